/*
 * Implements a script-driven suggestion drop-down. Browser script first calls LoadConfig, which
 * builds a fixed pool of Section and Item controls from configuration XML. Script then calls Load,
 * which parses suggestion XML into Item2 records and binds them onto that pool, and KeyPress,
 * which moves, opens or deletes the selection. items holds every control slot in configuration
 * order, items2 holds the entries shown now grouped by section order, and selectedItem indexes
 * items2, with -1 meaning nothing is highlighted. LoadConfig must run before Load, because
 * SetWidth reads items[0] and LoadData2 needs the section tables filled by ResetUI2.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Resources;
using System.Threading;
using System.Globalization;
using System.Reflection;
using System.Net;
using System.Windows.Resources;
using System.Windows.Browser;

namespace ELMENIA
{
    /// <summary>
    /// One parsed suggestion entry, held in items2; BindData copies its fields onto a pooled Item
    /// control and links the two both ways.
    /// </summary>
    public class Item2
    {
        /// <summary>
        /// Type from the Item element's type attribute; it is also the key into sections and the
        /// value passed to App.DeleteItem.
        /// </summary>
        public string ItemType;

        /// <summary>
        /// Integers from the Title element's comma-separated hl attribute; null when the attribute
        /// is absent.
        /// </summary>
        public int[] TitleHighlightPos;
        public string Title;
        public string Url;
        /// <summary>
        /// Part of the Description text from its last '[' onward, or empty when there is none;
        /// AnswerDesc holds the text before it.
        /// </summary>
        public string AnswerAttribution;
        public string AnswerDesc;
        public string ImageSource;
        public string ImageAltText;
        /// <summary>
        /// Dimensions from the Image element, 0 when missing; BindData uses them for image column
        /// widths and the answer image height.
        /// </summary>
        public double Height;
        public double Width;

        /// <summary>
        /// Control this entry is bound to, set by BindData; null until then.
        /// </summary>
        public Item Item;
    }

    public partial class Page : UserControl
    {
        /// <summary>
        /// Pool of controls rebuilt by ResetUI2 with maxItems per section in configuration order,
        /// so section k's slots start at the sum of maxItems of the sections before it.
        /// </summary>
        private List<Item> items = new List<Item>();
        /// <summary>
        /// Entries shown now, kept grouped in section order by GetNewItemPosition.
        /// </summary>
        private List<Item2> items2 = new List<Item2>();
        /// <summary>
        /// Index into items2; -1 means nothing is highlighted, and after the last entry is deleted
        /// it can equal items2.Count.
        /// </summary>
        private int selectedItem = 0;
        /// <summary>
        /// Extra height added to the section panel's height whenever the host height is set.
        /// </summary>
        private double minUiHeight = 17;

        /// <summary>
        /// Sections by type and by SectionPosition; ResetUI2 fills both together, so they must stay
        /// in step.
        /// </summary>
        private Dictionary<string, Section> sections = new Dictionary<string, Section>();
        private List<Section> sectionPositions = new List<Section>();

        public Page()
        {
            InitializeComponent();
            // Exposes the ScriptableMember members to browser script as thePage; the size hook
            // keeps the host height following the section panel.
            HtmlPage.RegisterScriptableObject("thePage", this);
            spSections.SizeChanged += new SizeChangedEventHandler(this.spSections_SizeChanged);
        }

        /// <summary>
        /// Script object supplied by the host; KeyPress invokes it with ItemSelected, so it must be
        /// set before that path runs.
        /// </summary>
        [ScriptableMember]
        public ScriptObject DropWindowCallback { get; set; }

        /// <summary>
        /// Handles key codes sent from script. RESIZE and DELETE only change layout or data. For
        /// any other code, including unknown ones, the current selection is reported afterwards:
        /// ClickItem on RETURN, SelectItem otherwise, and SelectItem(null) when nothing is
        /// selected.
        /// </summary>
        [ScriptableMember]
        public void KeyPress(string keyCode)
        {
            bool enter = false;
            bool delete = false;
            bool resize = false;
            switch (keyCode)
            {
                case "RESIZE":
                    App.SetHeight(Convert.ToInt32(spSections.ActualHeight + minUiHeight));
                    resize = true;
                    break;
                // In reverse mode ResetUI2 flips the UI vertically, so DOWN and UP swap to follow
                // what the user sees.
                case "DOWN":
                    if (App.IsReverseMode)
                        SelectPreviousItem();
                    else
                        SelectNextItem();
                    break;
                case "UP":
                    if (App.IsReverseMode)
                        SelectNextItem();
                    else
                        SelectPreviousItem();
                    break;
                case "DELETE":
                    // Removal needs an in-range selection and the control's permission; DeleteItem
                    // then moves the selection.
                    if (selectedItem > -1 && selectedItem < items2.Count)
                    {
                        if (items2[selectedItem].Item.IsRemoveEnabled)
                        {
                            items2[selectedItem].Item.RemoveItem();
                            DeleteItem(items2[selectedItem]);
                        }
                    }
                    delete = true;
                    break;
                case "RETURN":
                    enter = true;
                    break;
            }

            if (!delete && !resize)
            {
                if (selectedItem > -1)
                {
                    if (selectedItem < items2.Count)
                    {
                        if (enter)
                            App.ClickItem(items2[selectedItem].Item);
                        else
                            App.SelectItem(items2[selectedItem].Item);
                    }
                    else
                    {
                        // An index past the last entry, which DeleteItem can leave behind, is
                        // reported to the host as a LINK selection carrying the query and index
                        // -1; RETURN there does nothing.
                        if (!enter)
                        {
                            object[] paramsArray = { "LINK", string.Empty, App.Query, -1 };
                            DropWindowCallback.Invoke("ItemSelected", paramsArray);
                        }
                    }
                }
                else
                {
                    App.SelectItem(null);
                }
            }
        }

        [ScriptableMember]
        public bool Load(string xmlData, string query, string reset)
        {
            App.Query = query;
            App.XmlData = xmlData;
            // The query must not be null, since its length is stored for title highlighting.
            App.HighlightLength = query.Length;

            // High contrast uses the system menu color; otherwise a top-to-bottom gradient runs
            // from white to light grey.
            if (SystemParameters.HighContrast)
                brdUI.Background = new SolidColorBrush(SystemColors.MenuColor);
            else
            {
                LinearGradientBrush bgFill = new LinearGradientBrush();
                bgFill.StartPoint = new Point(0.5, 0);
                bgFill.EndPoint = new Point(0.5, 1);
                GradientStop gStPosOff = new GradientStop();
                gStPosOff.Color = Color.FromArgb(255, 255, 255, 255);
                bgFill.GradientStops.Add(gStPosOff);
                GradientStop gStPosOn = new GradientStop();
                gStPosOn.Color = Color.FromArgb(255, 235, 237, 239);
                gStPosOn.Offset = 1;
                bgFill.GradientStops.Add(gStPosOn);
                brdUI.Background = bgFill;
            }

            // A width under 1 means none has been set, so 265 scaled by the DPI factor is used;
            // 120 DPI gives 1.25 × 265 = 331.25. The value passes through a string because
            // SetWidth is also the scriptable entry.
            if (App.DropDownWidth < 1)
                SetWidth(Convert.ToString(App.DPIFactor * 265));

            // Only the exact string yes clears the current entries; anything else keeps them and
            // fills the room left in each section.
            LoadData2(reset == "yes");

            return true;
        }

        /// <summary>
        /// Applies host settings and rebuilds the controls, so it must run before Load. DPI is
        /// divided by 96; 144 gives a factor of 1.5 and font sizes of 18, 16.5, 15 and 18.
        /// </summary>
        [ScriptableMember]
        public bool LoadConfig(string DPI, string xmlConfig, string isSearchBoxMode, string IsNoTransparencyMode, string IsReverseMode, string market)
        {
            CultureInfo newCulture = null;
            App.DPIFactor = Convert.ToDouble(DPI) / 96.0;
            App.MainFontSize = 12 * App.DPIFactor;
            App.TitleFontSize = 11 * App.DPIFactor;
            App.AttributionFontSize = 10 * App.DPIFactor;
            App.ToolTipFontSize = 12 * App.DPIFactor;
            try
            {
                // The full market name is tried first; if it is rejected, its first two letters
                // are tried as a neutral culture, and a failure there propagates to the caller.
                newCulture = new CultureInfo(market);
            }
            catch (ArgumentException)
            {
                newCulture = new CultureInfo(market.Substring(0,2));
            }

            if (newCulture != null)
            {
                // Both cultures are set, so later number conversions and the satellite lookup
                // below follow the market.
                Thread.CurrentThread.CurrentCulture = newCulture;
                Thread.CurrentThread.CurrentUICulture = newCulture;
            }
            App.XmlConfig = xmlConfig;
            // Each flag is true only on an exact, case-sensitive match.
            App.IsSearchBoxMode = isSearchBoxMode == "SearchBox";
            App.IsNoTransparencyMode = IsNoTransparencyMode == "true";
            App.IsReverseMode = IsReverseMode == "Up";

            Assembly assembly = null;
            AssemblyPart _part = new AssemblyPart();

            // Without the package (a failed download) there are no localized strings.
            StreamResourceInfo res = App.resStream == null ? null : Application.GetResourceStream(new StreamResourceInfo(App.resStream, "application/binary"), new Uri("ELMENIALoc.dll", UriKind.Relative));
            assembly = res == null ? null : _part.Load(res.Stream);

            // The specific culture folder is tried first, then the neutral language folder; if
            // neither exists, the strings come from the main ELMENIALoc.dll.
            StreamResourceInfo cultureResourceInfo = res == null ? null : Application.GetResourceStream(new StreamResourceInfo(App.resStream, "application/binary"), new Uri(Thread.CurrentThread.CurrentCulture.Name + "/ELMENIALoc.resources.dll", UriKind.Relative));
            if (cultureResourceInfo != null)
            {
                _part.Load(cultureResourceInfo.Stream);            
            }
            else if (res != null)
            {
                //If cultureResourceInfo is null, we should be able to try the neutral culture now
                StreamResourceInfo neutralCultureResourceInfo = Application.GetResourceStream(new StreamResourceInfo(App.resStream, "application/binary"), new Uri(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName + "/ELMENIALoc.resources.dll", UriKind.Relative));
                if(neutralCultureResourceInfo != null)
                {
                    _part.Load(neutralCultureResourceInfo.Stream);
                }
            }

            // Without a localization assembly ResourceMan is null, and ResetUI2 then leaves the
            // section titles null.
            App.ResourceMan = assembly == null ? null : new ResourceManager("ELMENIALoc.Resources.AdvancedAddressBarLocalizedStrings", assembly);

            // Only the controls are rebuilt here; entries appear after a later Load.
            ResetUI2();
            return true;
        }


        /// <summary>
        /// Removes an entry from the shown list and keeps the highlight sensible; the controls are
        /// not rebound here. If the selection was after the removed entry, it moves back one so it
        /// stays on the same entry: selected 3 with 1 deleted gives 2. If the removed entry was
        /// selected, the entry that slid into its index is highlighted, or none when it was the
        /// last.
        /// </summary>
        public void DeleteItem(Item2 item)
        {
            App.DeleteItem(item.ItemType, item.Url, item.Title);
            int findPos = items2.IndexOf(item);
            string sType = item.ItemType;
            items2.Remove(item);
            // The type must be a key in sections, or the indexer throws KeyNotFoundException.
            sections[sType].ItemCount--;

            if (selectedItem > findPos)
            {
                SelectPreviousItem();
            }
            if (selectedItem == findPos)
            {
                SelectCurrentItem();
            }
            // App hears of the new selection only when the index is in range.
            if (selectedItem > -1 && selectedItem < items2.Count)
            {
                App.SelectItem(items2[selectedItem].Item);
            }
        }

        /// <summary>
        /// Collapses the section of this type once it has no entries; the type must be a configured
        /// one.
        /// </summary>
        public void HideEmptySection(string sectionType)
        {
            if (sections[sectionType].ItemCount < 1)
            {
                sections[sectionType].Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Returns the position in items2 of the entry bound to this control, which is the index
        /// KeyPress works with, or -1 when that entry is not shown.
        /// </summary>
        public int GetItemIndex(Item item)
        {
            int getVisualPos = items2.IndexOf(item.ItemData);
            return getVisualPos;
        }

        #region Private Methods

        /// <summary>
        /// Discards every section and control and builds new ones from App.XmlConfig. Each Section
        /// element, in order, becomes one collapsed Section with maxItems Item controls, and
        /// maxItems defaults to 1 when the attribute is absent.
        /// </summary>
        private void ResetUI2()
        {
            selectedItem = -1;
            UnselectCurrentItem();
            // Setting sections and items
            items.Clear();
            sections.Clear();
            sectionPositions.Clear();
            spSections.Children.Clear();
            int firstImageSuggestion = 0;

            // Reverse mode flips the grid and section panel with ScaleY -1, and below, sections
            // and stacked items are inserted at the front. items itself stays in configuration
            // order, which BindData depends on.
            if (App.IsReverseMode)
            {
                ScaleTransform flipVertical = new ScaleTransform();
                flipVertical.ScaleY = -1;
                grdUI.RenderTransform = flipVertical;
                spSections.RenderTransform = flipVertical;
            }
            else
            {
                grdUI.RenderTransform = null;
                spSections.RenderTransform = null;
            }

            StringReader sData = new StringReader(App.XmlConfig);
            XmlReader xmlReader = XmlReader.Create(sData);

            while (xmlReader.Read())
            {

                if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "Section")
                {
                    string sectionType = xmlReader.GetAttribute("type");
                    int maxItems = string.IsNullOrEmpty(xmlReader.GetAttribute("maxItems")) ? 1 : Convert.ToInt32(xmlReader.GetAttribute("maxItems"));

                    Section sectionControl = new Section();
                    sectionControl.SectionPosition = sectionPositions.Count;
                    sectionControl.SectionType = sectionType;
                    sectionControl.maxItems = maxItems;
                    sectionControl.Visibility = Visibility.Collapsed;

                    for (int i = 0; i < maxItems; i++)
                    {
                        Item itemCtr = new Item();
                        items.Add(itemCtr);
                        // ImageSuggestion controls sit in grid columns rather than a stack. The
                        // counter runs across the whole configuration and clears the template's
                        // columns only before the first control, so maxItems 3 gives columns 0, 1
                        // and 2.
                        if (sectionType == "ImageSuggestion")
                        {
                            if (firstImageSuggestion < 1)
                            {
                                sectionControl.spItemsImageSuggestion.ColumnDefinitions.Clear();
                            }
                            sectionControl.spItemsImageSuggestion.ColumnDefinitions.Add(new ColumnDefinition());
                            sectionControl.spItemsImageSuggestion.Children.Add(itemCtr);
                            Grid.SetColumn(itemCtr, firstImageSuggestion);
                            firstImageSuggestion++;
                        } else
                        {
                            if (App.IsReverseMode)
                                sectionControl.spItems.Children.Insert(0, itemCtr);
                            else
                                sectionControl.spItems.Children.Add(itemCtr);
                        }
                    }
                    sectionPositions.Add(sectionControl);
                    // A second Section element with the same type throws ArgumentException here,
                    // so each type can appear only once.
                    sections.Add(sectionType, sectionControl);
                    // The header text is looked up as SectionHeader plus the type; the
                    // null-conditional leaves it null when there is no resource manager.
                    sectionControl.Title = App.ResourceMan?.GetString("SectionHeader" + sectionType);
                    if (App.IsReverseMode)
                    {
                        // Reverse mode anchors the header and items to the bottom with a 20-unit
                        // bottom margin.
                        sectionControl.grdHeader.VerticalAlignment = VerticalAlignment.Bottom;
                        sectionControl.spItemsMain.VerticalAlignment = VerticalAlignment.Bottom;
                        sectionControl.spItemsMain.Margin = new Thickness(0,0,0,20);
                        sectionControl.spItemsImageSuggestion.Margin = new Thickness(0, 0, 0, 20);
                        spSections.Children.Insert(0, sectionControl);
                    }
                    else
                    {
                        spSections.Children.Add(sectionControl);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the host height equal to the panel height plus minUiHeight, so 200 becomes 217;
        /// Convert.ToInt32 rounds fractions to the nearest integer, with ties going to even.
        /// </summary>
        private void spSections_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double newHeight = e.NewSize.Height;
            App.SetHeight(Convert.ToInt32(newHeight + minUiHeight));
        }

        /// <summary>
        /// Moves down one entry, wrapping from the last entry to -1 (nothing) and from -1 to 0;
        /// with 3 entries the cycle is -1, 0, 1, 2, -1. With no entries it stays at -1.
        /// </summary>
        private void SelectNextItem()
        {
            UnselectCurrentItem();

            selectedItem++;
            if (selectedItem > items2.Count - 1)
            {
                selectedItem = -1;
            }

            SelectCurrentItem();
        }

        /// <summary>
        /// Moves up one entry, wrapping from -1 to the last entry; with 3 entries the cycle is -1,
        /// 2, 1, 0, -1. An index left past the end by a delete drops by one and lands on the last
        /// entry.
        /// </summary>
        private void SelectPreviousItem()
        {
            UnselectCurrentItem();

            selectedItem--;
            if (selectedItem < -1)
            {
                selectedItem = items2.Count - 1;
            }
            SelectCurrentItem();
        }

        /// <summary>
        /// Only an in-range index touches a control, so -1 or a stale index after a delete is
        /// ignored.
        /// </summary>
        private void UnselectCurrentItem()
        {
            if (selectedItem > -1 && selectedItem < items2.Count)
            {
                VisualStateManager.GoToState(items2[selectedItem].Item, "Unselected", true);
            }
        }

        private void SelectCurrentItem()
        {
            if (selectedItem > -1 && selectedItem < items2.Count)
            {
                VisualStateManager.GoToState(items2[selectedItem].Item, "Selected", true);
            }
        }

        /// <summary>
        /// Returns the insertion index for a new entry of this type: the number of entries in this
        /// section and every earlier one. With counts A 2, B 1 and C 4, a new B entry goes at 3,
        /// after B's entry and before C's, which keeps items2 grouped by section.
        /// </summary>
        private int GetNewItemPosition(string sectionType)
        {
            int section = sections[sectionType].SectionPosition;
            int position = 0;

            for (int i = 0; i <= section; i++)
            {
                position += sectionPositions[i].ItemCount;
            }

            return position;
        }

        /// <summary>
        /// Stores the drop-down width and derives App.TextBlockWidth by subtracting the section
        /// grid margins, the border thickness, column 1 of a control's template grid and the title
        /// margins. items[0] serves only as a template, so at least one section must be configured.
        /// For example, width 300, margins 4, borders 2, column 20 and title margins 10 give 264.
        /// </summary>
        [ScriptableMember]
        public void SetWidth(string newWidth)
        {
            App.DropDownWidth = Convert.ToDouble(newWidth);
            Item emptyItem = items[0];
            double textBlockWidth = App.DropDownWidth - grdSections.Margin.Left - grdSections.Margin.Right - brdUI.BorderThickness.Left - brdUI.BorderThickness.Right;
            App.TextBlockWidth = textBlockWidth - emptyItem.grdDefault.ColumnDefinitions[1].Width.Value - emptyItem.ItemTitle.Margin.Left - emptyItem.ItemTitle.Margin.Right;
        }

        /// <summary>
        /// Parses App.XmlData into items2 and binds it through BindData. A reset clears the entries
        /// and counts and returns every control and section to collapsed with fresh colors. Without
        /// a reset, the existing entries and counts stay, and parsing only fills the room left in
        /// each section.
        /// </summary>
        private void LoadData2(bool reset)
        {
            if (reset)
            {
                selectedItem = -1;
                UnselectCurrentItem();
                items2.Clear();
                for (int section = 0; section < sectionPositions.Count; section++)
                {
                    sectionPositions[section].ItemCount = 0;
                    sectionPositions[section].Visibility = Visibility.Collapsed;
                    // Section titles use the system text color in high contrast and grey
                    // otherwise.
                    if (SystemParameters.HighContrast)
                        sectionPositions[section].txtSectionTitle.Foreground = new SolidColorBrush(SystemColors.WindowTextColor);
                    else
                        sectionPositions[section].txtSectionTitle.Foreground = new SolidColorBrush(Color.FromArgb(255,153,153,153));
                }

                foreach (Item item in items)
                {
                    item.Visibility = Visibility.Collapsed;
                    // Each control gets either system colors or fixed brushes, including one
                    // gradient for hover and another for selection.
                    if (SystemParameters.HighContrast)
                    {
                        item.ItemTitle.Foreground = new SolidColorBrush(SystemColors.WindowTextColor);
                        item.txtAnswerTitle.Foreground = new SolidColorBrush(SystemColors.WindowTextColor);
                        item.txtAnswerDesc.Foreground = new SolidColorBrush(SystemColors.WindowTextColor);
                        item.txtAnswerAttribution.Foreground = new SolidColorBrush(SystemColors.WindowTextColor);
                        item.bdrMouseOver.Background = new SolidColorBrush(SystemColors.HighlightColor);
                        item.bdrMouseOver.BorderBrush = new SolidColorBrush(SystemColors.HighlightColor);
                        item.bdrSelected.Background = new SolidColorBrush(SystemColors.HighlightColor);
                        item.bdrSelected.BorderBrush = new SolidColorBrush(SystemColors.HighlightColor);
                    }
                    else
                    {
                        item.ItemTitle.Foreground = new SolidColorBrush(Colors.Black);
                        item.txtAnswerTitle.Foreground = new SolidColorBrush(Colors.Black);
                        item.txtAnswerDesc.Foreground = new SolidColorBrush(Colors.Black);
                        item.txtAnswerAttribution.Foreground = new SolidColorBrush(Color.FromArgb(255, 204, 204, 204));
                        
                        LinearGradientBrush brush = new LinearGradientBrush();
                        brush.StartPoint = new Point(0.5, 0);
                        brush.EndPoint = new Point(0.5, 1);
                        GradientStop gStPosOff = new GradientStop();
                        gStPosOff.Color = Color.FromArgb(255, 235, 242, 244);
                        brush.GradientStops.Add(gStPosOff);
                        GradientStop gStPosOn = new GradientStop();
                        gStPosOn.Color = Color.FromArgb(255, 215, 237, 244);
                        gStPosOn.Offset = 1;
                        brush.GradientStops.Add(gStPosOn);
                        item.bdrMouseOver.Background = brush;

                        item.bdrMouseOver.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 195, 215, 230));

                        LinearGradientBrush brush2 = new LinearGradientBrush();
                        brush2.StartPoint = new Point(0.5, 0);
                        brush2.EndPoint = new Point(0.5, 1);
                        GradientStop gStPosOff2 = new GradientStop();
                        gStPosOff2.Color = Color.FromArgb(255, 236, 245, 255);
                        brush2.GradientStops.Add(gStPosOff2);
                        GradientStop gStPosOn2 = new GradientStop();
                        gStPosOn2.Color = Color.FromArgb(255, 208, 229, 255);
                        gStPosOn2.Offset = 1;
                        brush2.GradientStops.Add(gStPosOn2);
                        item.bdrSelected.Background = brush2;

                        item.bdrSelected.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 132, 172, 221));
                    }
                }

                if (sections.ContainsKey("ImageSuggestion") && sections["ImageSuggestion"] != null)
                {
                    // Every column is reset to one star, so the column count must be at least
                    // maxItems, or the indexer throws.
                    for (int j = 0; j < sections["ImageSuggestion"].maxItems; j++)
                    {
                        sections["ImageSuggestion"].spItemsImageSuggestion.ColumnDefinitions[j].Width = new GridLength(1, GridUnitType.Star);
                    }
                }
            }
            else
            {
                // After a delete, a section's entries bind to its first controls again, so the
                // controls past its entries are hidden and unselected first. For example, with
                // maxItems 2 and one entry left, the section's second control is hidden.
                int first = 0;
                foreach (Section section in sectionPositions)
                {
                    for (int i = first + section.ItemCount; i < first + section.maxItems; i++)
                    {
                        VisualStateManager.GoToState(items[i], "Unselected", false);
                        items[i].Visibility = Visibility.Collapsed;
                    }
                    first += section.maxItems;
                }
            }

            // With no data the controls stay as reset and BindData is not called.
            if (string.IsNullOrEmpty(App.XmlData))
            {
                return;
            }

            StringReader sData = new StringReader(App.XmlData);
            XmlReader xmlReader = XmlReader.Create(sData);
            int itemId = -1;
            bool skipFlag = false;

            while (xmlReader.Read())
            {
                if (xmlReader.NodeType == XmlNodeType.Element)
                {
                    switch (xmlReader.Name)
                    {
                        // An Item of an unconfigured type, or one whose section already holds
                        // maxItems entries, sets skipFlag, so its Title, Url, Description and
                        // Image children are ignored until the next Item.
                        case "Item":
                            {
                                string sType = xmlReader.GetAttribute("type");

                                if (!sections.ContainsKey(sType))
                                {
                                    skipFlag = true;
                                    continue;
                                }
                                if (sections[sType].maxItems <= sections[sType].ItemCount)
                                {
                                    skipFlag = true;
                                    continue;
                                }
                                skipFlag = false;
                                Item2 iCtrl = new Item2();
                                iCtrl.ItemType = sType;
                                // The entry is inserted at the end of its section, and itemId
                                // stays its index while its children are read.
                                itemId = GetNewItemPosition(sType);
                                items2.Insert(itemId, iCtrl);
                                sections[sType].ItemCount = sections[sType].ItemCount + 1;
                                break;
                            }
                        case "Title":
                            {
                                if (skipFlag)
                                    continue;

                                // parsing highlight positions
                                string hl = xmlReader.GetAttribute("hl");
                                int[] iPos = null;
                                if (hl != null)
                                {
                                    // hl is split on commas with empty pieces dropped, so "0,3,,7"
                                    // becomes [0, 3, 7]; a piece that is not a number throws
                                    // FormatException.
                                    string[] ihl = hl.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                    iPos = new int[ihl.Length];

                                    for (int i = 0; i < ihl.Length; i++)
                                    {
                                        iPos[i] = Convert.ToInt32(ihl[i]);
                                    }
                                }
                                items2[itemId].TitleHighlightPos = iPos;

                                // Read moves to the element's text node, whose Value is the title.
                                // These children must follow an Item, because items2[itemId] with
                                // itemId -1 throws.
                                xmlReader.Read();
                                items2[itemId].Title = xmlReader.Value;
                                break;
                            }
                        case "Url":
                            {
                                if (skipFlag)
                                    continue;
                                xmlReader.Read();
                                items2[itemId].Url = xmlReader.Value;
                                break;
                            }
                        case "Description":
                            {
                                if (skipFlag)
                                    continue;
                                xmlReader.Read();
                                // Text from the last '[' onward becomes the attribution, so "Some
                                // text [Source]" gives "Some text " and "[Source]".
                                int pos = xmlReader.Value.LastIndexOf('[');
                                if (pos > -1)
                                {
                                    items2[itemId].AnswerAttribution = xmlReader.Value.Substring(pos);
                                    items2[itemId].AnswerDesc = xmlReader.Value.Remove(pos);
                                }
                                else
                                {
                                    items2[itemId].AnswerAttribution = "";
                                    items2[itemId].AnswerDesc = xmlReader.Value;
                                }
                                break;
                            }
                        case "Image":
                            {
                                if (skipFlag)
                                    continue;

                                String imgSrc = xmlReader.GetAttribute("source");
                                // Missing dimensions become 0, and a missing source or alt becomes
                                // empty.
                                double iHeight = String.IsNullOrEmpty(xmlReader.GetAttribute("height")) ? 0 : Convert.ToDouble(xmlReader.GetAttribute("height"));
                                double iWidth = String.IsNullOrEmpty(xmlReader.GetAttribute("width")) ? 0 : Convert.ToDouble(xmlReader.GetAttribute("width"));
                                String iAlt = xmlReader.GetAttribute("alt");

                                items2[itemId].ImageSource = !String.IsNullOrEmpty(imgSrc) ? imgSrc : String.Empty;
                                items2[itemId].ImageAltText = !String.IsNullOrEmpty(iAlt) ? iAlt : String.Empty;
                                items2[itemId].Height = iHeight;
                                items2[itemId].Width = iWidth;
                                break;
                            }
                    }
                }
            }
            BindData();
        }

        /// <summary>
        /// Maps each entry in items2 onto a pooled control and makes sections with entries visible.
        /// Because items2 is grouped by section, moving to a later section jumps to that section's
        /// first slot, the sum of the earlier sections' maxItems; otherwise the slot advances by
        /// one. With A maxItems 2 and B maxItems 3, entries A1, B1 and B2 land in slots 0, 2 and 3.
        /// </summary>
        private void BindData()
        {
            int GetSection = 0;
            // Starting at -1 lets the first entry of section 0 advance to slot 0.
            int GetPosition = -1;
            int SectionItem = 0;
            double dColWidth;
            int i, counter;

            foreach (Item2 itemctrl2 in items2)
            {
                if (GetSection < sections[itemctrl2.ItemType].SectionPosition)
                {
                    GetSection = sections[itemctrl2.ItemType].SectionPosition;
                    GetPosition = 0;
                    for (i = 0; i < GetSection; i++)
                    {
                        GetPosition += sectionPositions[i].maxItems;
                    }
                }
                else
                {
                    GetPosition++;
                }
                Item itemCtrl = items[GetPosition];
                itemCtrl.ItemType = itemctrl2.ItemType;
                itemCtrl.TitleHighlightPos = itemctrl2.TitleHighlightPos;
                itemCtrl.Title = itemctrl2.Title;
                itemCtrl.Url = itemctrl2.Url;
                itemCtrl.AnswerAttribution = itemctrl2.AnswerAttribution;
                itemCtrl.AnswerDesc = itemctrl2.AnswerDesc;
                itemCtrl.ImageSource = itemctrl2.ImageSource;
                itemCtrl.ImageAltText = itemctrl2.ImageAltText;
                if (itemctrl2.ItemType == "ImageSuggestion")
                {
                    dColWidth = 1;
                    if (itemctrl2.Height != 0 && itemctrl2.Width != 0)
                    {
                        // Image columns get a star width proportional to the image's aspect ratio,
                        // so 100 wide by 50 high gives 140; 1 is used when either dimension is 0.
                        dColWidth = (itemctrl2.Width * 70) / itemctrl2.Height;
                    }
                    // SectionItem counts the image entries bound so far, which is also their
                    // column index.
                    sections["ImageSuggestion"].spItemsImageSuggestion.ColumnDefinitions[SectionItem].Width = new GridLength(dColWidth, GridUnitType.Star);
                    SectionItem++;
                }
                if (itemctrl2.ItemType == "Answer")
                {
                    // An answer image's maximum height comes from the Image element, or 0 when
                    // none was given.
                    itemCtrl.imgAnswerImage.MaxHeight = itemctrl2.Height;
                }
                // The two-way link lets KeyPress reach the control from an entry and GetItemIndex
                // reach the entry from a control.
                itemctrl2.Item = itemCtrl;
                itemCtrl.ItemData = itemctrl2;
                VisualStateManager.GoToState(itemCtrl, "Unselected", false);
                itemCtrl.Visibility = Visibility.Visible;
            }

            // HideEmtySections
            foreach (Section section in sectionPositions)
            {
                // Sections are only shown here; empty ones stay as the reset or HideEmptySection
                // left them.
                if (section.ItemCount > 0)
                {
                    section.Visibility = Visibility.Visible;
                }
            }
        }
        #endregion
    }
}
