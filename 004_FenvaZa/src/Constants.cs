/*
 * Defines panel and setup-error codes and C_SetupUI, which bundles a panel, output type and error
 * result; OutType comes from RalmedexApoCtrl through the static import.
 */
using static FenvaZa.RalmedexApoCtrl;

namespace FenvaZa
{
    public class Constants
    {
        /// <summary>
        /// Members after NONE are numbered implicitly from 1, so HEADPHONES is 1 and SPK_CHANGE is
        /// 5; inserting a member renumbers those after it.
        /// </summary>
        public enum PanelId
        {
            RALMEDEX_APO3_GUI_PANEL_NONE = 0,  // None - Invalid
            RALMEDEX_APO3_GUI_PANEL_HEADPHONES,// Headphones
            RALMEDEX_APO3_GUI_PANEL_SPEAKERS,  // Speakers
            RALMEDEX_APO3_GUI_PANL_INT_SPK,    // Int SPK
            RALMEDEX_APO3_GUI_PANEL_OFF,   // RALMEDEX Effects are turned off
            RALMEDEX_APO3_GUI_PANEL_SPK_CHANGE
        };

        public enum ErrorSetupUI
        {
            No_Error,
            RALMEDEX_Audio_Is_Unavailable_For_The_Specified_Audio_Device_CloseAllWindow,
            Audio_Driver_Uninstalled_Please_Reinstall_The_Audio_Driver_App_Exits
        }

        public class C_SetupUI
        {
            public PanelId Param_PanelId;

            public OutType Param_OutType;
            public ErrorSetupUI ErrorType;
            public bool IsErrorOccured;

            /// <summary>
            /// Defaults to no panel and no error; ErrorType and IsErrorOccured are separate fields,
            /// so setting one leaves the other unchanged.
            /// </summary>
            public C_SetupUI()
            {
                Param_PanelId = PanelId.RALMEDEX_APO3_GUI_PANEL_NONE;
                Param_OutType = OutType.otCount;
                ErrorType = ErrorSetupUI.No_Error;
                IsErrorOccured = false;
            
           
            }

        }
    }
}
