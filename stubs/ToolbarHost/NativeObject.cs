// Part of the plain stand-in for the native toolbar program: the base of every object the plug-ins Invoke.
using System;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace NativeToolbar
{
    /// <summary>
    /// A native object as the plug-in code sees it: a ScriptObject whose Invoke(name, args) calls the public
    /// method of that name, with the arguments converted to its parameter types (missing ones are null or 0,
    /// extra ones are ignored). A returned NativeObject reaches the caller as a ScriptObject of its instance.
    /// </summary>
    public abstract class NativeObject
    {
        public virtual object Invoke(PluginInstanceHost caller, string name, object[] args)
        {
            MethodInfo method = GetType().GetMethod(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (method == null)
            {
                throw new MissingMethodException(GetType().Name, name);
            }
            object result = Call(caller, this, method, args);
            return result is NativeObject native ? caller.Wrap(native) : result;
        }

        /// <summary>Calls method on target with args converted to its parameter types.</summary>
        public static object Call(PluginInstanceHost caller, object target, MethodInfo method, object[] args)
        {
            ParameterInfo[] parameters = method.GetParameters();
            object[] converted = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                converted[i] = Convert(caller, i < args.Length ? args[i] : null, parameters[i].ParameterType);
            }
            try
            {
                return method.Invoke(target, converted);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        /// <summary>Converts a value crossing the script boundary to type (numbers, bools, enums, host objects).</summary>
        public static object Convert(PluginInstanceHost caller, object value, Type type)
        {
            Type plain = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null)
            {
                return type.IsValueType && plain == type ? Activator.CreateInstance(type) : null;
            }
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            NativeObject native = caller?.Unwrap(value);
            if (native != null && type.IsInstanceOfType(native))
            {
                return native;
            }
            if (plain.IsEnum)
            {
                return value is string text ? Enum.Parse(plain, text, true) : Enum.ToObject(plain, System.Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(plain))
            {
                return System.Convert.ChangeType(value, plain, CultureInfo.InvariantCulture);
            }
            return value;
        }
    }
}
