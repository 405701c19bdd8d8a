/*
 * Backs a WPF window where the user picks what is plugged into the headphone endpoint. It shows a
 * paged grid of up to six list entries plus fixed earbuds, over-ear and external-speaker icons.
 * The list starts with an optional external-speaker entry, followed by entries from
 * CustomerHeadphoneList.xml in the application folder, keeping only names the APO control resolves
 * to an EQ id. UpdateCurrentHpSelectionApo reads the engine's EQ id and output type to preselect
 * an entry, SetupUI paints the page, and clicks go through SwitchToSelectedHeadphone, which
 * highlights a label and can push the choice to the APO. Current fields hold the pending choice
 * and Previous fields hold the committed one that Cancel restores; the window is hidden rather
 * than closed, so this state persists between showings.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using System.Management;
using System.Windows;
using System.Windows.Media;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using FenvaZa;
using Microsoft.Win32;
using System.Windows.Media.Imaging;

namespace APO3GUI
{
    /// <summary>
    /// Interaction logic for HeadphoneSelectionWnd.xaml
    /// </summary>
    public partial class HeadphoneSelectionWnd : Window
    {
        /// <summary>
        /// The first six values, 0 to 5, are slot positions on the displayed page and are produced
        /// by casting a list index modulo cNumOfHeadphonesPerPage. The last four are the fixed
        /// icons, whose entries are found by label rather than by position.
        /// </summary>
        public enum HeadphoneModel
        {
            HEADPHONE_OEM_1,
            HEADPHONE_OEM_2,
            HEADPHONE_OEM_3,
            HEADPHONE_OEM_4,
            HEADPHONE_OEM_5,
            HEADPHONE_OEM_6,
            HEADPHONE_EARBUDS,
            HEADPHONE_OVEREAR,
            HEADPHONE_EXTERNAL_SPEAKER,
            HEADPHONE_INTERNAL_SPEAKER
        }

        /// <summary>
        /// One selectable entry: display label, small and large images, and the APO EQ id, which is
        /// -1 for the external-speaker entry.
        /// </summary>
        public class HeadphoneInfo
        {
            public HeadphoneInfo(string label, int EqId, string imagePathSmall, string imagePathLarge)
            {
                LabelHeadphone = label;
                // If either image cannot be constructed, both fall back to the bundled over-ear
                // pictures, so a bad path in the XML still yields an entry with images.
                try
                {
                    ImageHeadphoneSmall = new BitmapImage(new Uri(imagePathSmall, UriKind.RelativeOrAbsolute));
                    ImageHeadphoneLarge = new BitmapImage(new Uri(imagePathLarge, UriKind.RelativeOrAbsolute));
                }
                catch (Exception)
                {
                    ImageHeadphoneSmall = new BitmapImage(new Uri("ui_images/ralmedex_standard_overear_xsmall.png", UriKind.Relative));
                    ImageHeadphoneLarge = new BitmapImage(new Uri("ui_images/ralmedex_standard_overear_small.png", UriKind.Relative));
                }
                headphoneEqId = EqId;
            }
            public string LabelHeadphone { get; set; }
            public BitmapImage ImageHeadphoneSmall { get; set; }
            public BitmapImage ImageHeadphoneLarge { get; set; }
            public int headphoneEqId { get; set; }
        }

        App the_app;
        private RalmedexApoCtrl m_apoCtrl;
        HeadphoneXWnd parent_wnd;
        /// <summary>
        /// Orange marks the selected label; SwitchToSelectedHeadphone resets every label to white
        /// before applying it.
        /// </summary>
        private SolidColorBrush orangeColor = new SolidColorBrush(Color.FromRgb(241, 101, 33));
        private SolidColorBrush yellowColor = new SolidColorBrush(Color.FromRgb(253, 184, 19));
        private SolidColorBrush grayColor = new SolidColorBrush(Color.FromRgb(103, 103, 103));
        private SolidColorBrush whiteColor = new SolidColorBrush(Color.FromRgb(255, 255, 255));

        /// <summary>
        /// Slots per page. It splits the list into pages and maps a list index to a page (index /
        /// 6) and a slot (index % 6).
        /// </summary>
        private const int cNumOfHeadphonesPerPage = 6;
        /// <summary>
        /// Previous fields hold the committed choice that Cancel restores and Save overwrites;
        /// Current fields hold the pending choice set by clicks. ApoSelectedHeadphone is the choice
        /// SetupUI records while the window is hidden.
        /// </summary>
        public HeadphoneModel PreviousSelectedHeadphone = HeadphoneModel.HEADPHONE_EARBUDS;
        public HeadphoneModel CurrentSelectedHeadphone = HeadphoneModel.HEADPHONE_EARBUDS;
        public HeadphoneModel ApoSelectedHeadphone = HeadphoneModel.HEADPHONE_EARBUDS;
        /// <summary>
        /// The displayed page, OEM_HeaphonePageIndex, can differ from
        /// CurrentSelected_OEM_HeaphonePageIndex when the user pages away from the selected entry.
        /// </summary>
        public int OEM_HeadphoneTotalNumOfPages = 1;
        public int OEM_HeaphonePageIndex;
        public int PreviousSelected_OEM_HeaphonePageIndex;
        public int CurrentSelected_OEM_HeaphonePageIndex;

        /// <summary>
        /// Null until an entry is matched; the fixed-icon cases in SwitchToSelectedHeadphone set it
        /// back to null when the list has no entry with their label.
        /// </summary>
        public HeadphoneInfo SelectedHeadphoneInfo;
        public ArrayList OEMHeadphoneList;
        /// <summary>
        /// Set when no APO control exists at construction, so that UpdateCurrentHpSelectionApo
        /// rebuilds the list once one appears.
        /// </summary>
        private bool UpdateOEMHeadphoneList = false;
        /// <summary>
        /// Lets SetupUI copy the initial current selection into the previous one only on its first
        /// call.
        /// </summary>
        private bool bFirstRun = true;

        /// <summary>
        /// Builds the list and preselects the engine's current entry before InitializeComponent.
        /// This order works because UpdateCurrentHpSelectionApo only sets fields and touches no
        /// XAML control.
        /// </summary>
        public HeadphoneSelectionWnd()
        {
            the_app = (App)(Application.Current);

            parent_wnd = (HeadphoneXWnd)Owner;

            OEMHeadphoneList = new ArrayList();
            // Without an APO control no XML entry passes the EQ-id lookup below, so the list then
            // holds at most the external-speaker entry.
            m_apoCtrl = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
            if (m_apoCtrl != null)
            {
                m_apoCtrl.GetHeadphoneInfoFromApo(); //Update the headphone EQ info...
            }
            else
            {
                //No APO to get the headphone EQ list yet, refresh the list once it is available
                UpdateOEMHeadphoneList = true;
            }
            // When present, the external-speaker entry is list index 0, which is page 0, slot
            // OEM_1.
            if (!App.DisableExtSpkIcon)
            {
                OEMHeadphoneList.Add(new HeadphoneInfo(the_app.rm.GetString("ExternalSpeakers"), -1, "ui_images/ralmedex_standard_externalspeakers_xsmall.png", "ui_images/ralmedex_standard_externalspeakers_small.png"));
            }
            string rootUIPath = AppDomain.CurrentDomain.BaseDirectory;
            string FullPathName = rootUIPath + "CustomerHeadphoneList.xml";
            XmlDocument headphoneListDoc = new XmlDocument();
            try
            {
                headphoneListDoc.Load(FullPathName);

                // Any exception here, such as a missing file or a Headphone node lacking a Name or
                // image child, ends the loop and keeps the entries already added.
                foreach (XmlNode headphoneItem in headphoneListDoc.SelectNodes("/HeadphoneList/Headphone"))
                {
                    string labelHeadphone = headphoneItem["Name"].InnerText;
                    string smallIconName = headphoneItem["ImagePathSmall"].InnerText;
                    // Icon paths become file URIs under the application folder, unlike the
                    // relative paths used for the external-speaker icons.
                    string smallIconPath = "file:///" + rootUIPath + smallIconName;
                    string largeIconName = headphoneItem["ImagePathLarge"].InnerText;
                    string largeIconPath = "file:///" + rootUIPath + largeIconName;
                    int headphoneEqIndex = -1;
                    if (m_apoCtrl != null)
                    {
                        headphoneEqIndex = m_apoCtrl.GetHeadphoneIdbyName(labelHeadphone);
                        // Names the APO does not know, with an id below zero, are dropped, so list
                        // order follows the XML minus those names.
                        if (headphoneEqIndex >= 0)
                        {
                            // Generic names are replaced by localized strings so that
                            // SwitchToSelectedHeadphone can later find the earbuds and over-ear
                            // entries by exact label comparison.
                            if ((labelHeadphone.Contains("In-Ear")) ||
                                (labelHeadphone.Contains("Earbuds")))
                            {
                                labelHeadphone = the_app.rm.GetString("Earbuds");
                            }
                            if (labelHeadphone.Contains("Over-Ear"))
                            {
                                labelHeadphone = the_app.rm.GetString("OverearHeadphones");
                            }
                            
                            OEMHeadphoneList.Add(new HeadphoneInfo(labelHeadphone, headphoneEqIndex, smallIconPath, largeIconPath));
                        }
                    }                
                }

            }
            catch (Exception)
            {
            }
            // Rounded up so a partial last page counts: 7 entries give ceil(7/6) = 2 pages, 6
            // entries give 1, and an empty list gives 0.
            OEM_HeadphoneTotalNumOfPages = (int)Math.Ceiling((double)OEMHeadphoneList.Count / (double)cNumOfHeadphonesPerPage);
            UpdateCurrentHpSelectionApo();
            InitializeComponent();
        }

        /// <summary>
        /// Closing this window shuts down the whole application through CloseTheApp; normal
        /// dismissal goes through BacktoParentWnd, which only hides it.
        /// </summary>
        private void onHeadphoneSelectionWndClosed(object sender, EventArgs e)
        {
            the_app.CloseTheApp();
        }

        /// <summary>
        /// Rebuilds the list the same way the constructor does, after asking the APO control to
        /// reload its headphone EQ info. Unlike the constructor, it does not touch the selection
        /// fields.
        /// </summary>
        private void Refresh()
        {
            if (m_apoCtrl != null)
            {
                m_apoCtrl.GetHeadphoneInfoFromApo(); //Update the headphone EQ info...
            }
            // Clearing first makes the rebuild replace the list rather than append to it.
            OEMHeadphoneList.Clear();
            if (!App.DisableExtSpkIcon)
            {
                OEMHeadphoneList.Add(new HeadphoneInfo(the_app.rm.GetString("ExternalSpeakers"), -1, "ui_images/ralmedex_standard_externalspeakers_xsmall.png", "ui_images/ralmedex_standard_externalspeakers_small.png"));
            }
            string rootUIPath = AppDomain.CurrentDomain.BaseDirectory;
            string FullPathName = rootUIPath + "CustomerHeadphoneList.xml";
            XmlDocument headphoneListDoc = new XmlDocument();
            try
            {
                headphoneListDoc.Load(FullPathName);

                foreach (XmlNode headphoneItem in headphoneListDoc.SelectNodes("/HeadphoneList/Headphone"))
                {
                    string labelHeadphone = headphoneItem["Name"].InnerText;
                    string smallIconName = headphoneItem["ImagePathSmall"].InnerText;
                    string smallIconPath = "file:///" + rootUIPath + smallIconName;
                    string largeIconName = headphoneItem["ImagePathLarge"].InnerText;
                    string largeIconPath = "file:///" + rootUIPath + largeIconName;
                    int headphoneEqIndex = -1;
                    if (m_apoCtrl != null)
                    {
                        headphoneEqIndex = m_apoCtrl.GetHeadphoneIdbyName(labelHeadphone);
                        if (headphoneEqIndex >= 0)
                        {
                            if ((labelHeadphone.Contains("In-Ear")) ||
                                (labelHeadphone.Contains("Earbuds")))
                            {
                                labelHeadphone = the_app.rm.GetString("Earbuds");
                            }
                            if (labelHeadphone.Contains("Over-Ear"))
                            {
                                labelHeadphone = the_app.rm.GetString("OverearHeadphones");
                            }

                            OEMHeadphoneList.Add(new HeadphoneInfo(labelHeadphone, headphoneEqIndex, smallIconPath, largeIconPath));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            // Recomputed because the list length can change with the APO's EQ list.
            OEM_HeadphoneTotalNumOfPages = (int)Math.Ceiling((double)OEMHeadphoneList.Count / (double)cNumOfHeadphonesPerPage);
        }

        /// <summary>
        /// Re-fetches the APO control on each call because it may appear after construction, then
        /// aligns the selection fields with what the engine reports. If no entry matches, the
        /// fields keep their old values.
        /// </summary>
        public void UpdateCurrentHpSelectionApo()
        {
            m_apoCtrl = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
            // A count of at most 1 means only the external-speaker entry, or nothing, was loaded
            // while the APO was absent. The flag is cleared before the refresh, so the refresh
            // runs once.
            if (UpdateOEMHeadphoneList &&
                (m_apoCtrl != null) &&
                (OEMHeadphoneList.Count<=1))
            {
                UpdateOEMHeadphoneList = false;
                Refresh();
            }
            if ((m_apoCtrl == null) &&
                (CurrentSelected_OEM_HeaphonePageIndex==0) &&
                (SelectedHeadphoneInfo != null) &&
                (SelectedHeadphoneInfo.LabelHeadphone.Contains(the_app.rm.GetString("ExternalSpeakers"))) &&
                (OEMHeadphoneList.Count>1))
            {
                // APO not ready, and last headphone selection is External Speaker. Need to remove it.
                HeadphoneInfo hpInfo = (HeadphoneInfo)OEMHeadphoneList[1];
                // Index 1 lies on page 0 in the second slot, hence OEM_2.
                SelectedHeadphoneInfo = hpInfo;
                CurrentSelected_OEM_HeaphonePageIndex = 0;
                CurrentSelectedHeadphone = HeadphoneModel.HEADPHONE_OEM_2;
                PreviousSelected_OEM_HeaphonePageIndex = CurrentSelected_OEM_HeaphonePageIndex;
                OEM_HeaphonePageIndex = CurrentSelected_OEM_HeaphonePageIndex;
            }
            if (m_apoCtrl != null)
            {
                int headphoneEQId = -1;
                // apoGetHpEq fills apoParams, from which the engine's current EQ id is read on the
                // next line.
                m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoGetHpEq, 0);
                headphoneEQId = (int)m_apoCtrl.apoParams[(int)RalmedexApoCtrl.ParamId.RALMEDEX_APO_HPEQ_ID];

                // In external mode the entry is found by label, because the external-speaker
                // entry's EQ id is -1 and cannot be matched by id.
                if (m_apoCtrl.IDeviceType == (int)RalmedexApoCtrl.OutType.otExternal)
                {
                    for (int i = 0; i < OEMHeadphoneList.Count; i++)
                    {
                        HeadphoneInfo hpInfo = (HeadphoneInfo)OEMHeadphoneList[i];
                        if (hpInfo.LabelHeadphone.Contains(the_app.rm.GetString("ExternalSpeakers")))
                        {
                            SelectedHeadphoneInfo = hpInfo;
                            // Worked example: i = 7 gives page 7 / 6 = 1 and slot 7 % 6 = 1, which
                            // is OEM_2 on the second page; the displayed page moves to it too.
                            CurrentSelected_OEM_HeaphonePageIndex = i / cNumOfHeadphonesPerPage;
                            CurrentSelectedHeadphone = (HeadphoneModel)(i % cNumOfHeadphonesPerPage);
                            PreviousSelected_OEM_HeaphonePageIndex = CurrentSelected_OEM_HeaphonePageIndex;
                            OEM_HeaphonePageIndex = CurrentSelected_OEM_HeaphonePageIndex;
                            return;
                        }
                    }
                }
                else
                {
                    // A negative id from the engine matches nothing, and the fields stay
                    // unchanged.
                    if (headphoneEQId >= 0)
                    {
                        for (int i = 0; i < OEMHeadphoneList.Count; i++)
                        {
                            HeadphoneInfo hpInfo = (HeadphoneInfo)OEMHeadphoneList[i];
                            if (hpInfo.headphoneEqId == headphoneEQId)
                            {
                                SelectedHeadphoneInfo = hpInfo;
                                CurrentSelected_OEM_HeaphonePageIndex = i / cNumOfHeadphonesPerPage;
                                CurrentSelectedHeadphone = (HeadphoneModel)(i % cNumOfHeadphonesPerPage);
                                PreviousSelected_OEM_HeaphonePageIndex = CurrentSelected_OEM_HeaphonePageIndex;
                                OEM_HeaphonePageIndex = CurrentSelected_OEM_HeaphonePageIndex;
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Repaints the highlight for CurrentSelectedHeadphone and resolves SelectedHeadphoneInfo.
        /// With updateApo true, it also switches the engine's output type and EQ and refreshes the
        /// owner's selection button.
        /// </summary>
        public void SwitchToSelectedHeadphone(bool updateApo)
        {
            LabelHeadphoneEarBuds.Foreground = whiteColor;
            LabelHeadphoneOverear.Foreground = whiteColor;
            LabelHeadphoneExtSpeaker.Foreground = whiteColor;
            LabelHeadphoneOEM_1.Foreground = whiteColor;
            LabelHeadphoneOEM_2.Foreground = whiteColor;
            LabelHeadphoneOEM_3.Foreground = whiteColor;
            LabelHeadphoneOEM_4.Foreground = whiteColor;
            LabelHeadphoneOEM_5.Foreground = whiteColor;
            LabelHeadphoneOEM_6.Foreground = whiteColor;

            switch (CurrentSelectedHeadphone)
            {
                case HeadphoneModel.HEADPHONE_OEM_1:
                    // An OEM slot is highlighted and resolved only while its page is displayed;
                    // after paging away, the label stays white and SelectedHeadphoneInfo keeps the
                    // earlier entry. The list index is page * 6 + slot, so page 1 with OEM_1 gives
                    // index 6.
                    if (CurrentSelected_OEM_HeaphonePageIndex == OEM_HeaphonePageIndex)
                    {
                        LabelHeadphoneOEM_1.Foreground = orangeColor;
                        SelectedHeadphoneInfo = (HeadphoneInfo)OEMHeadphoneList[CurrentSelected_OEM_HeaphonePageIndex * cNumOfHeadphonesPerPage];
                    }
                    break;
                case HeadphoneModel.HEADPHONE_OEM_2:
                    if (CurrentSelected_OEM_HeaphonePageIndex == OEM_HeaphonePageIndex)
                    {
                        LabelHeadphoneOEM_2.Foreground = orangeColor;
                        SelectedHeadphoneInfo = (HeadphoneInfo)OEMHeadphoneList[CurrentSelected_OEM_HeaphonePageIndex * cNumOfHeadphonesPerPage + 1];
                    }
                    break;
                case HeadphoneModel.HEADPHONE_OEM_3:
                    if (CurrentSelected_OEM_HeaphonePageIndex == OEM_HeaphonePageIndex)
                    {
                        LabelHeadphoneOEM_3.Foreground = orangeColor;
                        // Page 1 with OEM_3 resolves to index 1 * 6 + 2 = 8.
                        SelectedHeadphoneInfo = (HeadphoneInfo)OEMHeadphoneList[CurrentSelected_OEM_HeaphonePageIndex * cNumOfHeadphonesPerPage + 2];
                    }
                    break;
                case HeadphoneModel.HEADPHONE_OEM_4:
                    if (CurrentSelected_OEM_HeaphonePageIndex == OEM_HeaphonePageIndex)
                    {
                        LabelHeadphoneOEM_4.Foreground = orangeColor;
                        SelectedHeadphoneInfo = (HeadphoneInfo)OEMHeadphoneList[CurrentSelected_OEM_HeaphonePageIndex * cNumOfHeadphonesPerPage + 3];
                    }
                    break;
                case HeadphoneModel.HEADPHONE_OEM_5:
                    if (CurrentSelected_OEM_HeaphonePageIndex == OEM_HeaphonePageIndex)
                    {
                        LabelHeadphoneOEM_5.Foreground = orangeColor;
                        SelectedHeadphoneInfo = (HeadphoneInfo)OEMHeadphoneList[CurrentSelected_OEM_HeaphonePageIndex * cNumOfHeadphonesPerPage + 4];
                    }
                    break;
                case HeadphoneModel.HEADPHONE_OEM_6:
                    if (CurrentSelected_OEM_HeaphonePageIndex == OEM_HeaphonePageIndex)
                    {
                        LabelHeadphoneOEM_6.Foreground = orangeColor;
                        SelectedHeadphoneInfo = (HeadphoneInfo)OEMHeadphoneList[CurrentSelected_OEM_HeaphonePageIndex * cNumOfHeadphonesPerPage + 5];
                    }
                    break;
                // Earbuds, over-ear and the external speaker are not paged slots: their list entry
                // is found by its label, and none is selected when the list holds no such entry.
                case HeadphoneModel.HEADPHONE_EARBUDS:
                    LabelHeadphoneEarBuds.Foreground = orangeColor;
                    SelectedHeadphoneInfo = OEMHeadphoneList.Cast<HeadphoneInfo>().FirstOrDefault(hp => hp.LabelHeadphone == the_app.rm.GetString("Earbuds"));
                    break;
                case HeadphoneModel.HEADPHONE_OVEREAR:
                    LabelHeadphoneOverear.Foreground = orangeColor;
                    SelectedHeadphoneInfo = OEMHeadphoneList.Cast<HeadphoneInfo>().FirstOrDefault(hp => hp.LabelHeadphone == the_app.rm.GetString("OverearHeadphones"));
                    break;
                case HeadphoneModel.HEADPHONE_EXTERNAL_SPEAKER:
                    LabelHeadphoneExtSpeaker.Foreground = orangeColor;
                    SelectedHeadphoneInfo = OEMHeadphoneList.Cast<HeadphoneInfo>().FirstOrDefault(hp => hp.LabelHeadphone == the_app.rm.GetString("ExternalSpeakers"));
                    break;
                default:
                    break;
            }
            

            // Nothing reaches the APO when no control exists or no entry was resolved, so the
            // engine keeps its previous setting.
            if ((updateApo)&&
                (m_apoCtrl != null) &&
                (SelectedHeadphoneInfo != null))
            {
                //Update APO headphone setting accordingly...
                if (SelectedHeadphoneInfo.LabelHeadphone.Contains(the_app.rm.GetString("ExternalSpeakers")))
                {
                    // DispatchSpeakerChange is called only when the output type actually changes;
                    // choosing an external speaker sends no EQ id.
                    if (m_apoCtrl.IDeviceType != (int)RalmedexApoCtrl.OutType.otExternal)
                    {
                        m_apoCtrl.DispatchSpeakerChange((int)RalmedexApoCtrl.OutType.otExternal);  // switch to external speaker setting
                    }
                }
                else
                {
                    if (m_apoCtrl.IDeviceType != (int)RalmedexApoCtrl.OutType.otHeadphone)
                    {
                        m_apoCtrl.DispatchSpeakerChange((int)RalmedexApoCtrl.OutType.otHeadphone);  // switch to headphone setting
                    }
                    // The EQ id is sent on every headphone choice, even when the output type was
                    // already headphone.
                    m_apoCtrl.ApoCommand(RalmedexApoCtrl.EApoCommand.apoPutHpEq, SelectedHeadphoneInfo.headphoneEqId);
                }
                // Owner is read again here, and the owner's button is refreshed only when an owner
                // is set.
                parent_wnd = (HeadphoneXWnd)Owner;
                if (parent_wnd != null)
                {
                    parent_wnd.SetupHeadphoneSelectionButton();
                }
            }
        }

        /// <summary>
        /// Repaints arrows, slots and highlight for the displayed page and current selection. It
        /// passes false to SwitchToSelectedHeadphone, so nothing is pushed to the APO. It runs
        /// before the window is shown and after each page turn.
        /// </summary>
        public void SetupUI()
        {
            // Re-fetched so that later clicks use an APO control that has become available since
            // construction.
            m_apoCtrl = the_app.GetApoCtrl(RalmedexApoCtrl.RalmedexDeviceEndpointType.RALMEDEX_APO_ENDPOINT_HEADPHONES);
            // On the first call the pending selection also becomes the committed one, so an
            // immediate Cancel returns to it.
            if (bFirstRun)
            {
                PreviousSelectedHeadphone = CurrentSelectedHeadphone;
                bFirstRun = false;
            }
            SetupButtonDisplay();

            UpdateArrowColor();
            UpdateOEMHeadphones();
            SwitchToSelectedHeadphone(false);
            // Recorded each time the window is about to be shown, but not on page turns, which
            // run while it is visible. Cancel uses it as the engine's selection.
            if (!IsVisible)
            {
                ApoSelectedHeadphone = CurrentSelectedHeadphone;
            }
        }

        /// <summary>
        /// Localized texts for the title, the fixed icons and the buttons are reassigned from the
        /// app's resource manager on every SetupUI call.
        /// </summary>
        private void SetupButtonDisplay()
        {
            LableHeadphoneSelectionTitle.Text = the_app.rm.GetString("WhatsConnected");
            LabelHeadphoneEarBuds.Text = the_app.rm.GetString("Earbuds");
            LabelHeadphoneOverear.Text = the_app.rm.GetString("OverearHeadphones");
            LabelHeadphoneExtSpeaker.Text = the_app.rm.GetString("ExternalSpeakers");

            ButtonSave.Content = the_app.rm.GetString("Save");
            ButtonCancel.Content = the_app.rm.GetString("Cancel");
        }

        /// <summary>
        /// Returns null when nothing is selected, so callers must handle a missing image.
        /// </summary>
        public BitmapImage GetCurrentSelectedHeadphoneImageLarge()
        {
            if (SelectedHeadphoneInfo != null)
            {
                return SelectedHeadphoneInfo.ImageHeadphoneLarge;
            }
            return null;
        }

        /// <summary>
        /// Collapses all six slots, then fills them in order from the first entry of the displayed
        /// page until the list runs out. With 8 entries on page 1, start_index is 6, so slots 1 and
        /// 2 show entries 6 and 7 and slots 3 to 6 stay collapsed.
        /// </summary>
        public void UpdateOEMHeadphones()
        {
            int start_index = OEM_HeaphonePageIndex * cNumOfHeadphonesPerPage;
            ImageHeadphoneOEM_1.Visibility = Visibility.Collapsed;
            LabelHeadphoneOEM_1.Visibility = Visibility.Collapsed;
            ImageHeadphoneOEM_2.Visibility = Visibility.Collapsed;
            LabelHeadphoneOEM_2.Visibility = Visibility.Collapsed;
            ImageHeadphoneOEM_3.Visibility = Visibility.Collapsed;
            LabelHeadphoneOEM_3.Visibility = Visibility.Collapsed;
            ImageHeadphoneOEM_4.Visibility = Visibility.Collapsed;
            LabelHeadphoneOEM_4.Visibility = Visibility.Collapsed;
            ImageHeadphoneOEM_5.Visibility = Visibility.Collapsed;
            LabelHeadphoneOEM_5.Visibility = Visibility.Collapsed;
            ImageHeadphoneOEM_6.Visibility = Visibility.Collapsed;
            LabelHeadphoneOEM_6.Visibility = Visibility.Collapsed;
            if (start_index < OEMHeadphoneList.Count)
            {
                HeadphoneInfo hpInfo = (HeadphoneInfo)OEMHeadphoneList[start_index];
                ImageHeadphoneOEM_1.Source = hpInfo.ImageHeadphoneSmall;
                LabelHeadphoneOEM_1.Text = hpInfo.LabelHeadphone;
                ImageHeadphoneOEM_1.Visibility = Visibility.Visible;
                LabelHeadphoneOEM_1.Visibility = Visibility.Visible;
                start_index++;
            }

            if (start_index < OEMHeadphoneList.Count)
            {
                HeadphoneInfo hpInfo = (HeadphoneInfo)OEMHeadphoneList[start_index];
                ImageHeadphoneOEM_2.Source = hpInfo.ImageHeadphoneSmall;
                LabelHeadphoneOEM_2.Text = hpInfo.LabelHeadphone;
                ImageHeadphoneOEM_2.Visibility = Visibility.Visible;
                LabelHeadphoneOEM_2.Visibility = Visibility.Visible;
                start_index++;
            }

            if (start_index < OEMHeadphoneList.Count)
            {
                HeadphoneInfo hpInfo = (HeadphoneInfo)OEMHeadphoneList[start_index];
                ImageHeadphoneOEM_3.Source = hpInfo.ImageHeadphoneSmall;
                LabelHeadphoneOEM_3.Text = hpInfo.LabelHeadphone;
                ImageHeadphoneOEM_3.Visibility = Visibility.Visible;
                LabelHeadphoneOEM_3.Visibility = Visibility.Visible;
                start_index++;
            }

            if (start_index < OEMHeadphoneList.Count)
            {
                HeadphoneInfo hpInfo = (HeadphoneInfo)OEMHeadphoneList[start_index];
                ImageHeadphoneOEM_4.Source = hpInfo.ImageHeadphoneSmall;
                LabelHeadphoneOEM_4.Text = hpInfo.LabelHeadphone;
                ImageHeadphoneOEM_4.Visibility = Visibility.Visible;
                LabelHeadphoneOEM_4.Visibility = Visibility.Visible;
                start_index++;
            }

            if (start_index < OEMHeadphoneList.Count)
            {
                HeadphoneInfo hpInfo = (HeadphoneInfo)OEMHeadphoneList[start_index];
                ImageHeadphoneOEM_5.Source = hpInfo.ImageHeadphoneSmall;
                LabelHeadphoneOEM_5.Text = hpInfo.LabelHeadphone;
                ImageHeadphoneOEM_5.Visibility = Visibility.Visible;
                LabelHeadphoneOEM_5.Visibility = Visibility.Visible;
                start_index++;
            }

            if (start_index < OEMHeadphoneList.Count)
            {
                HeadphoneInfo hpInfo = (HeadphoneInfo)OEMHeadphoneList[start_index];
                ImageHeadphoneOEM_6.Source = hpInfo.ImageHeadphoneSmall;
                LabelHeadphoneOEM_6.Text = hpInfo.LabelHeadphone;
                ImageHeadphoneOEM_6.Visibility = Visibility.Visible;
                LabelHeadphoneOEM_6.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hides rather than closes, so the list and selection fields persist for the next showing;
        /// it also collapses the owner's blurred background.
        /// </summary>
        private void BacktoParentWnd()
        {
            parent_wnd = (HeadphoneXWnd)Owner;
            if (parent_wnd != null)
            {
                parent_wnd.Background_MainBlurry.Visibility = Visibility.Collapsed;
            }
            this.InvalidateVisual();
            this.Hide();
        }

        /// <summary>
        /// Restores the committed choice and pushes it back to the APO, since slot clicks already
        /// applied the pending choice to the engine.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Page 0 with OEM_1 is list index 0, the external-speaker entry unless
            // App.DisableExtSpkIcon is set. In this case the committed choice is replaced by
            // ApoSelectedHeadphone, depending on the engine's current output type.
            if ((PreviousSelected_OEM_HeaphonePageIndex == 0) && (PreviousSelectedHeadphone == HeadphoneModel.HEADPHONE_OEM_1))
            {
                if (m_apoCtrl != null)
                {
                    // Overwrite mode and headphone then change to mode speaker cannot change to selected headphone.
                    // It will show headphone name dispite load internal speaker. So force show External.
                    if ((CurrentSelectedHeadphone != PreviousSelectedHeadphone) &&
                            (m_apoCtrl.IDeviceType == (int)RalmedexApoCtrl.OutType.otHeadphone))
                    {
                        PreviousSelectedHeadphone = (ApoSelectedHeadphone != CurrentSelectedHeadphone) ? ApoSelectedHeadphone : CurrentSelectedHeadphone;
                    }
                    else if (m_apoCtrl.IDeviceType == (int)RalmedexApoCtrl.OutType.otExternal)
                    {
                        PreviousSelectedHeadphone = ApoSelectedHeadphone;
                    }
                }
            }

            // Page indices are restored before SwitchToSelectedHeadphone, whose OEM cases resolve
            // an entry only when the selected page equals the displayed one.
            CurrentSelectedHeadphone = PreviousSelectedHeadphone;
            CurrentSelected_OEM_HeaphonePageIndex = PreviousSelected_OEM_HeaphonePageIndex;
            OEM_HeaphonePageIndex = CurrentSelected_OEM_HeaphonePageIndex;
            SwitchToSelectedHeadphone(true);
            UpdateOEMHeadphones();
            BacktoParentWnd();
        }

        /// <summary>
        /// Commits the pending choice. The APO already received it on the click, so Save mostly
        /// records it; an external-speaker choice is also dispatched through the app with the
        /// endpoint's registry path.
        /// </summary>
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            PreviousSelectedHeadphone = CurrentSelectedHeadphone;
            PreviousSelected_OEM_HeaphonePageIndex = CurrentSelected_OEM_HeaphonePageIndex;
            OEM_HeaphonePageIndex = CurrentSelected_OEM_HeaphonePageIndex;
            UpdateOEMHeadphones();
            if ((SelectedHeadphoneInfo != null) &&
                SelectedHeadphoneInfo.LabelHeadphone.Contains(the_app.rm.GetString("ExternalSpeakers")))
            {
                BacktoParentWnd();
                // Stays empty when no APO control exists, and the app still receives the dispatch.
                string regPath = "";
                if (m_apoCtrl != null)
                {
                    regPath = m_apoCtrl.apoEndpoint.RegistryPath;
                }
                the_app.DispatchSpeakerChangeFromHeadphoneSelectionPanel((int)RalmedexApoCtrl.OutType.otExternal, regPath);
            }
            else
            {
                BacktoParentWnd();                
            }
        }

        /// <summary>
        /// Fixed icons record page 0 as their page; their cases in SwitchToSelectedHeadphone ignore
        /// the page and find the entry by label.
        /// </summary>
        private void ExtSpeaker_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CurrentSelectedHeadphone = HeadphoneModel.HEADPHONE_EXTERNAL_SPEAKER;
            CurrentSelected_OEM_HeaphonePageIndex = 0;
            SwitchToSelectedHeadphone(true);
        }

        private void Overear_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CurrentSelectedHeadphone = HeadphoneModel.HEADPHONE_OVEREAR;
            CurrentSelected_OEM_HeaphonePageIndex = 0;
            SwitchToSelectedHeadphone(true);
        }

        private void Earbuds_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CurrentSelectedHeadphone = HeadphoneModel.HEADPHONE_EARBUDS;
            CurrentSelected_OEM_HeaphonePageIndex = 0;
            SwitchToSelectedHeadphone(true);
        }

        /// <summary>
        /// OEM slots take the displayed page as the selected page, so the page check in
        /// SwitchToSelectedHeadphone passes and the index becomes page * 6 + slot.
        /// </summary>
        private void HeadphoneOEM_1_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CurrentSelectedHeadphone = HeadphoneModel.HEADPHONE_OEM_1;
            CurrentSelected_OEM_HeaphonePageIndex = OEM_HeaphonePageIndex;
            SwitchToSelectedHeadphone(true);
        }

        private void HeadphoneOEM_2_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CurrentSelectedHeadphone = HeadphoneModel.HEADPHONE_OEM_2;
            CurrentSelected_OEM_HeaphonePageIndex = OEM_HeaphonePageIndex;
            SwitchToSelectedHeadphone(true);
        }

        private void HeadphoneOEM_3_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CurrentSelectedHeadphone = HeadphoneModel.HEADPHONE_OEM_3;
            CurrentSelected_OEM_HeaphonePageIndex = OEM_HeaphonePageIndex;
            SwitchToSelectedHeadphone(true);
        }

        private void HeadphoneOEM_4_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CurrentSelectedHeadphone = HeadphoneModel.HEADPHONE_OEM_4;
            CurrentSelected_OEM_HeaphonePageIndex = OEM_HeaphonePageIndex;
            SwitchToSelectedHeadphone(true);
        }

        private void HeadphoneOEM_5_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CurrentSelectedHeadphone = HeadphoneModel.HEADPHONE_OEM_5;
            CurrentSelected_OEM_HeaphonePageIndex = OEM_HeaphonePageIndex;
            SwitchToSelectedHeadphone(true);
        }

        private void HeadphoneOEM_6_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CurrentSelectedHeadphone = HeadphoneModel.HEADPHONE_OEM_6;
            CurrentSelected_OEM_HeaphonePageIndex = OEM_HeaphonePageIndex;
            SwitchToSelectedHeadphone(true);
        }

        /// <summary>
        /// The left arrow shows on any page after the first, and the right arrow on any page before
        /// the last. With 0 pages the right-arrow test is 0 &lt; -1, so that arrow is hidden.
        /// </summary>
        private void UpdateArrowColor()
        {
            if (OEM_HeaphonePageIndex > 0)
            {
                ArrowLeft.Visibility = Visibility.Visible;
            }
            else
            {
                ArrowLeft.Visibility = Visibility.Collapsed;
            }
            if (OEM_HeaphonePageIndex < (OEM_HeadphoneTotalNumOfPages - 1))
            {
                ArrowRight.Visibility = Visibility.Visible;
            }
            else
            {
                ArrowRight.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// The index is kept within 0 to pages - 1, then SetupUI repaints the slots, arrows and
        /// highlight for the new page.
        /// </summary>
        private void ArrowLeft_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (OEM_HeaphonePageIndex > 0)
            {
                OEM_HeaphonePageIndex--;
            }
            SetupUI();
        }

        private void ArrowRight_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (OEM_HeaphonePageIndex < (OEM_HeadphoneTotalNumOfPages - 1))
            {
                OEM_HeaphonePageIndex++;
            }
            SetupUI();
        }

        /// <summary>
        /// Dragging the title moves the window; DragMove needs the left button held down, which
        /// this event ensures.
        /// </summary>
        private void LableHeadphoneSelectionTitle_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            DragMove();
        } 
    }
}
