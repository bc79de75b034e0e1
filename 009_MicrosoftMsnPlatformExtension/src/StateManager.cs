using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Microsoft.Msn.PlatformExtension
{
    /// <summary>
    /// Provides for holding the browser state data (being active) even if the window is not being rendered.
    /// </summary>
    public class StateManager
    {
        /// <summary>
        /// Provides a mechanism for client apps to pass custom data in and out.
        /// </summary>
        public delegate void SaveStateEventHandler(SessionState state, SaveHint hint);

        /// <summary>
        /// Provides a mechanism for client apps to pass custom data in and out.
        /// </summary>
        public delegate void LoadStateEventHandler(SessionState state, LoadHint hint);

        /// <summary>
        /// Tells the client if the browser is deactivating or destroying.
        /// </summary>
        public enum SaveHint
        {
            /// <summary>
            /// The session is not in use, but not being destroyed either.
            /// </summary>
            SessionDeactivating,

            /// <summary>
            /// The session is being destroyed.
            /// </summary>
            SessionBeingDestroyed,

            /// <summary>
            /// Other names callers use for a session being destroyed.
            /// </summary>
            SessionDestroyed = SessionBeingDestroyed,
            NewHwnd = SessionBeingDestroyed,

            /// <summary>
            /// A component saves its state because the application is ending.
            /// </summary>
            SaveOnApplicationTermination = 2
        }

        /// <summary>
        /// Tells the client if the browser is prefetching, activating, or reactivated.
        /// </summary>
        public enum LoadHint
        {
            /// <summary>
            /// Data init work should happen.
            /// </summary>
            Prefetch,

            /// <summary>
            /// The active window is being created for the first time, so end-data is passed into the SessionState object.
            /// </summary>
            Activation,

            /// <summary>
            /// The active window being returned after being deactivated, so end-data is passed into the SessionState object.
            /// </summary>
            Reactivated,

            /// <summary>
            /// Other names callers use for the first activation of a new browser window, a
            /// reactivation and the data init work.
            /// </summary>
            NewHwnd = Activation,
            RefreshByReload = Reactivated,
            Initial = Prefetch,

            /// <summary>
            /// A component drops the state it holds for the session.
            /// </summary>
            DeleteEntry = 3
        }

        /// <summary>
        /// Fired when state data needs to be saved.
        /// </summary>
        public event SaveStateEventHandler SaveState;
        /// <summary>
        /// Fired when state data needs to be loaded.
        /// </summary>
        public event LoadStateEventHandler LoadState;

        /// <summary>
        /// Forwarded for the client app and only called when the Toolbar is shown or hidden
        /// </summary>
        public event Action<bool> ToolbarHidden = delegate { };
        /// <summary>
        /// Initialized with empty delegates so the Raise methods can invoke them without null
        /// checks.
        /// </summary>
        public event Action<bool> ToolbarVisible = delegate { };
        public event Action CatastrophicUIVisible = delegate { };
        public event Action TheaterModeVisible = delegate { };

        /// <summary>
        /// Keyed by session id; 0 in activeSessionId means no session is active.
        /// </summary>
        Dictionary<long, SessionState> statesMap = new Dictionary<long, SessionState>();
        long activeSessionId;

        /// <summary>
        /// Accessor for the currently active session.
        /// </summary>
        public SessionState ActiveSession
        {
            get
            {
                SessionState state = null;
                statesMap.TryGetValue(activeSessionId, out state);
                return state;
            }
        }

        internal StateManager()
        {
        }

        /// <summary>
        /// Creates a new session and stores it away for later use.
        /// </summary>
        /// <param name="sessionId">The session id of the session being created.</param>
        public void CreateNewSession(long sessionId, long parentWindow, long frameWindow)
        {
            SessionState state = new SessionState(sessionId, parentWindow, frameWindow);
            // These handlers are removed in DisposeState with matching delegates; the two lists
            // must stay in step or the manager keeps sessions alive.
            if (state.Browser != null)
            {
                state.Browser.ToolbarHidden += new Action<bool>(RaiseToolbarHidden);
                state.Browser.ToolbarVisible += new Action<bool>(RaiseToolbarVisible);
                state.Browser.CatastrophicUIVisible += new Action(RaiseCatastrophicUIVisible);
                state.Browser.TheaterMode += new Action(RaiseTheaterModeVisible);
            }
            // Re-creating an existing id replaces the stored state without saving or disposing the
            // old one or unhooking its events.
            statesMap[sessionId] = state;  // The client app who's doing this now needs to call ActivateSession after creating the browser.
        }

        /// <summary>
        /// Destroy and clean up a session.
        /// </summary>
        /// <param name="sessionId">The session id of the session being destroyed.</param>
        public void DestroySession(long sessionId)
        {
            SessionState state = null;
            if (statesMap.TryGetValue(sessionId, out state) == true)
            {
                // Clients save before disposal so the state is still usable inside the handler.
                RaiseSaveState(state, SaveHint.SessionBeingDestroyed);
                DisposeState(state);
                statesMap.Remove(sessionId);
            }

            // Clears the active id even when the session was not found, so an unknown active id is
            // reset too.
            if (sessionId == activeSessionId)
            {
                activeSessionId = 0;
            }
        }

        /// <summary>
        /// Makes sure a session is the one that's handled.
        /// </summary>
        /// <param name="sessionId">The session id of the session becoming active.</param> 
        public void ActivateSession(long sessionId)
        {
            // Short-circuit if the client app is already active.
            if (activeSessionId == sessionId)
            {
                return;
            }

            SessionState incomingState = null;
            statesMap.TryGetValue(sessionId, out incomingState);

            // An unknown id is ignored and the current session stays active.
            if (incomingState != null)
            {
                // Handle the state of the previously active session.
                SessionState deactivatingState = null;
                statesMap.TryGetValue(activeSessionId, out deactivatingState);
                if (deactivatingState != null)
                {
                    RaiseSaveState(deactivatingState, SaveHint.SessionDeactivating);
                }

                LoadHint loadHint = LoadHint.Activation;
                // The first activation gets Activation and marks the state; every later one gets
                // Reactivated.
                if (incomingState.LoadedOnce == true)
                {
                    loadHint = LoadHint.Reactivated;
                }
                else
                {
                    incomingState.LoadedOnce = true;
                }

                // Set before LoadState is raised so handlers see the new session as ActiveSession.
                activeSessionId = sessionId;

                RaiseLoadState(incomingState, loadHint);
            }
        }

        /// <summary>
        /// Destroy and clean up for all sessions.
        /// </summary>
        internal void DestroyAllSessions()
        {
            // Make sure all state objects are properly cleaned up.
            foreach (SessionState state in statesMap.Values)
            {
                RaiseSaveState(state, SaveHint.SessionBeingDestroyed);
                DisposeState(state);
            }
            statesMap.Clear();
        }

        internal void Dispose()
        {
            DestroyAllSessions();
        }

        private void RaiseSaveState(SessionState state, SaveHint hint)
        {
            if (state != null && SaveState != null)
            {
                SaveState(state, hint);
            }
        }

        private void RaiseLoadState(SessionState state, LoadHint hint)
        {
            if (state != null && LoadState != null)
            {
                LoadState(state, hint);
            }
        }

        private void DisposeState(SessionState state)
        {
            // New delegates over the same instance method compare equal, so these removals match
            // the subscriptions made in CreateNewSession.
            if (state.Browser != null)
            {
                state.Browser.ToolbarHidden -= new Action<bool>(RaiseToolbarHidden);
                state.Browser.ToolbarVisible -= new Action<bool>(RaiseToolbarVisible);
                state.Browser.CatastrophicUIVisible -= new Action(RaiseCatastrophicUIVisible);
                state.Browser.TheaterMode -= new Action(RaiseTheaterModeVisible);
            }
            state.Dispose();
        }

        private void RaiseToolbarHidden(bool isDisabled)
        {
            ToolbarHidden(isDisabled);
        }

        private void RaiseToolbarVisible(bool isEnabled)
        {
            ToolbarVisible(isEnabled);
        }

        private void RaiseCatastrophicUIVisible()
        {
            CatastrophicUIVisible();
        }

        private void RaiseTheaterModeVisible()
        {
            TheaterModeVisible();
        }
    }
}
