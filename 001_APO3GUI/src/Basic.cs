/*
 * Runs the basic window of an audio-effect control panel. It shows power, surround, 3D, volume-max
 * and bass-boost toggles and an output-device picker, and passes each click to the shared App
 * object as an apoCommand. OnSourceInitialized hooks window messages registered by name, so
 * another process can press the power or advanced button, reset, or shut the app down. Each toggle
 * handler flips an image's Opacity, which doubles as its on/off state, sends the command, then
 * calls SetUI, which pulls parameters from the App and repaints every control. Output selection is
 * a mode: Arrow_copy_3_MouseUp opens it with a slide and a one-second timer, and
 * ShutdownSpeakerSelection ends it.
 */
using System;
using System.Threading;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Collections.Generic;

namespace APO3GUI
{
    public partial class Basic
    {
		/// <summary>
		/// Created the first time the output picker opens and reused after that. While the picker
		/// is open, its ticks refresh headphone availability. ShutdownSpeakerSelection stops it.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer dispatcherTimer;
		/// <summary>
		/// True only while the output picker is open. The label handlers ignore clicks when it is
		/// false, and ___MouseUp uses it to close the picker before showing help.
		/// </summary>
		private Boolean bSelectingOutput;
        /// <summary>
        /// Ids come from RegisterWindowMessage, so every process that registers the same string
        /// gets the same id. They are static, resolved once when the class is first used and before
        /// any window exists.
        /// </summary>
        public static readonly int WM_SHOWFIRSTINSTANCE = NativeMethods.RegisterWindowMessage("WM_SHOWFIRSTINSTANCE");
        private static readonly int WM_CLICK_POWER_BUTTON = NativeMethods.RegisterWindowMessage("WM_CLICK_POWER_BUTTON");
        private static readonly int WM_CLICK_ADVANCED_BUTTON = NativeMethods.RegisterWindowMessage("WM_CLICK_ADVANCED_BUTTON");
        private static readonly int WM_SHUTDOWN = NativeMethods.RegisterWindowMessage("WM_SHUTDOWN");
        private static readonly int WM_RESET = NativeMethods.RegisterWindowMessage("WM_RESET");
        private static readonly int WM_F1_KEY = NativeMethods.RegisterWindowMessage("WM_F1_KEY");
        private static readonly int WM_ALT_F4_KEY = NativeMethods.RegisterWindowMessage("WM_ALT_F4_KEY");
		
        /// <summary>
        /// Labels created in code over the three output icons. They act only as click targets and
        /// stay hidden outside selection mode.
        /// </summary>
        Label InternalLabel;
		Label HeadphoneLabel;
        Label ExternalLabel;
		/// <summary>
		/// Built once in the constructor. Yellow marks an enabled effect, gray a disabled one, and
		/// orange the Advanced label while power is on.
		/// </summary>
		SolidColorBrush orangeColor;
		SolidColorBrush yellowColor;
		SolidColorBrush grayColor;
		App the_app;

        /// <summary>
        /// Runs for every message the window receives. The show-first-instance test is a separate
        /// if, so it does not block the else-if chain below. The hook returns IntPtr.Zero and never
        /// sets handled, so WPF's own processing continues for every message, including the ones
        /// acted on here.
        /// </summary>
        IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (App.ShowTaskbarIcon && msg == WM_SHOWFIRSTINSTANCE)
            {
                // Passing null sender and args reuses the App's menu handler.
                the_app.onRestoreMenu_Click(null, null);
            }
            
            if (msg == WM_CLICK_POWER_BUTTON)
            {
                // The click handlers are called with null arguments. PowerButton_MouseUp and
                // Advanced_MouseUp never read them.
                PowerButton_MouseUp(null, null);
            }
            else if (msg == WM_CLICK_ADVANCED_BUTTON)
            {
                Advanced_MouseUp(null, null);
            }
            else if (msg == WM_SHUTDOWN)
            {
                the_app.Shutdown();
            }
            else if (msg == WM_RESET)
            {
                the_app.AdvancedPanel.ResetAll();
            }
            else if (msg == WM_F1_KEY)
            {
                // Injects an F1 keystroke into the active input. SendWait blocks until the key has
                // been processed.
                System.Windows.Forms.SendKeys.SendWait("{F1}");
            }
            else if (msg == WM_ALT_F4_KEY)
            {
                // Alt+F4 shuts down the whole application, as WM_SHUTDOWN does, instead of closing
                // only this window.
                the_app.Shutdown();
            }
            return IntPtr.Zero;
        }
        
		private void OnSourceInitialized(object sender, EventArgs e)
		{
			// The HWND exists only from SourceInitialized onward, so the hook can't be added
			// earlier. The constructor subscribes this handler.
			HwndSource source = (HwndSource)PresentationSource.FromVisual(this);
			source.AddHook(new HwndSourceHook(WndProc));
		}
	
		// Constructor
        public Basic()
        {
            orangeColor = new SolidColorBrush(Color.FromRgb(241, 101, 33));
            yellowColor = new SolidColorBrush(Color.FromRgb(253, 184, 19));
            grayColor = new SolidColorBrush(Color.FromRgb(103, 103, 103));
			// The_app is cast with as, and every handler below assumes the result is not null.
			the_app = App.Current as App;
			
			// Named XAML elements are null until InitializeComponent runs, so it must come before
			// the code below that uses them.
			InitializeComponent();
			
			SourceInitialized += new EventHandler(OnSourceInitialized);

			// The layout depends on the displayed product name. The first two names show the
			// studio logo. The third hides the 3D toggle and shifts surround and volume controls
			// left to close the gap. Any other name keeps the XAML layout and title.
			if (the_app.DisplayedProductName == "NORRELIX Premium Sound 2" || the_app.DisplayedProductName == "RALMEDEX Studio Sound") {
                ralmedexLogoSound.Visibility = Visibility.Collapsed;
                ralmedexLogoStudioSound.Visibility = Visibility.Visible;
				Title = "RALMEDEX Studio Sound";
			}
			else if (the_app.DisplayedProductName == "RALMEDEX Sound") {
                ralmedexLogoSound.Visibility = Visibility.Visible;
                ralmedexLogoStudioSound.Visibility = Visibility.Collapsed;
				Button_3D.Visibility = Visibility.Collapsed;
				_3D_label.Visibility = Visibility.Collapsed;
				// Worked example: a Surround label at Canvas.Left 300 moves to 230. The volume-max
				// label moves left by 47 and widens by 24, and bass boost moves by 10 and widens
				// by 10.
				Double x = (Double)Surround_label.GetValue(Canvas.LeftProperty);
				Surround_label.SetValue(Canvas.LeftProperty, x - 70); 	
				x = (Double)Button_Surround.GetValue(Canvas.LeftProperty);
				Button_Surround.SetValue(Canvas.LeftProperty, x - 70);
                x = (Double)Volume_max_label.GetValue(Canvas.LeftProperty);
                Volume_max_label.SetValue(Canvas.LeftProperty, x - 47);
                Double wid = (Double)Volume_max_label.GetValue(WidthProperty);
                Volume_max_label.SetValue(WidthProperty, wid + 24);
				x = (Double)Button_VolumeMax.GetValue(Canvas.LeftProperty);
				Button_VolumeMax.SetValue(Canvas.LeftProperty, x - 35);
				x = (Double)Bass_boost_label.GetValue(Canvas.LeftProperty);
				Bass_boost_label.SetValue(Canvas.LeftProperty, x - 10);
                wid = (Double)Bass_boost_label.GetValue(WidthProperty);
                Bass_boost_label.SetValue(WidthProperty, wid + 10);
				Title = "RALMEDEX Sound";
			}
			else if(the_app.DisplayedProductName == "NORRELIX Premium Voice Pro 2") {
				Title = "Premium Voice Pro";
			}

			// Maps each static TextBlock to a resource key. The texts are set once here, so a
			// later change in the resource manager will not refresh them.
			Dictionary<TextBlock, string> pairDictionary = new Dictionary<TextBlock,string>{
				{MASTER_POWER_lower, "advanced_help_master_power"},
				{BACK_TO_ADVANCED_SCREEN, "basic_help_advanced"},
                {TECHNOLOGY_ENABLED_FOR_THIS_TUNING, "basic_help_technology"},
                {CHANGE_THE_OUTPUT_DEVICE, "basic_help_output"},
				{_3D_label, "3D"},
				{Surround_label, "Surround"},
				{Bass_boost_label, "Bass_boost"},
				{Advanced_label, "Advanced"},
                {Internal_label, "Internal"},
                {External_1_label, "External1"},
                {External_2_label, "External2"},
				{Choose_output_label, "Choose_output"},
			};
			
			foreach (KeyValuePair<TextBlock, string> item in pairDictionary) {
				item.Key.Text = the_app.rm.GetString(item.Value);
			}			

            //Use the canvas size to position the label
            InternalLabel = new Label();            
            {                
                Double width = 90;
                Double height = 70;
                Double top = Canvas.GetTop(scrolling) + 80;
                Double left = Canvas.GetLeft(scrolling) + 50;
                
                InternalLabel.SetValue(Canvas.LeftProperty, left );
                InternalLabel.SetValue(Canvas.TopProperty, top );
                InternalLabel.SetValue(WidthProperty, width );
                InternalLabel.SetValue(HeightProperty, height );
				InternalLabel.Visibility = Visibility.Hidden;
                // Added to the output canvas hidden. Arrow_copy_3_MouseUp shows it when the picker
                // opens.
                BASIC_Minimal_OutputType.Children.Add( InternalLabel );
    
                InternalLabel.MouseUp += new MouseButtonEventHandler(InternalLabel_MouseUp);

				HeadphoneLabel = new Label();            
				width = 90;
                height = 70;
                top = Canvas.GetTop(scrolling) + 80;
                left = Canvas.GetLeft(scrolling) + 170;

                HeadphoneLabel.SetValue(Canvas.LeftProperty, left );
                HeadphoneLabel.SetValue(Canvas.TopProperty, top );
                HeadphoneLabel.SetValue(WidthProperty, width );
                HeadphoneLabel.SetValue(HeightProperty, height );
				HeadphoneLabel.Visibility = Visibility.Hidden;
				BASIC_Minimal_OutputType.Children.Add( HeadphoneLabel );

				HeadphoneLabel.MouseUp += new MouseButtonEventHandler(HeadphoneLabel_MouseUp);

                ExternalLabel = new Label();
                width = 80;
                height = 70;
                top = Canvas.GetTop(scrolling) + 80;
                left = Canvas.GetLeft(scrolling) + 290;

                ExternalLabel.SetValue(Canvas.LeftProperty, left); 
                ExternalLabel.SetValue(Canvas.TopProperty, top); 
                ExternalLabel.SetValue(WidthProperty, width); 
                ExternalLabel.SetValue(HeightProperty, height); 
                ExternalLabel.Visibility = Visibility.Hidden;
                BASIC_Minimal_OutputType.Children.Add( ExternalLabel ); 
                              
                ExternalLabel.MouseUp += new MouseButtonEventHandler(ExternalLabel_MouseUp);                
            }
            
            // Shows the assembly version, read from App, in the window's version text.
            Version.Text = App.AssemblyVersion;
        }

        /// <summary>
        /// Toggles the window between 650 and 630 wide. At 650 the help close button and icons are
        /// hidden. The test is an exact match on 650, so any other width counts as narrow and
        /// becomes 650.
        /// </summary>
        private void Mic_Button_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.Width == 650)
            {
                Close_help.Visibility = Visibility.Visible;
                BasicWindowIcons.Visibility = Visibility.Visible;
                this.Width = 630;
                return;
            }
            Close_help.Visibility = Visibility.Hidden;
            BasicWindowIcons.Visibility = Visibility.Hidden;
            this.Width = 650;
        }

		private void Basic_Minimal_HelpScreen_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Basic_Minimal_HelpScreen.Visibility = Visibility.Hidden;
        }
		
        /// <summary>
        /// Opens a web page through the shell's default handler for the URL.
        /// </summary>
        private void ralmedexLogo_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.audiomaker.example");
        }

		private void ExternalLabel_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
			if (!bSelectingOutput) {
				return;
			}

			ShutdownSpeakerSelection((int)App.SpeakerType.External);
        }

        /// <summary>
        /// Handles an item in the headphone profile menu. It stores "UAPO3-" plus the item's
        /// opModeValue as the headphone string before the speaker type is sent, so the profile is
        /// in place when the switch happens.
        /// </summary>
        private void onHeadphoneItemClicked(object sender, RoutedEventArgs e)
        {
            App.HPMenuItem menuItem = (App.HPMenuItem)sender;
            the_app.HeadphoneString = "UAPO3-" + menuItem.opModeValue;

            ShutdownSpeakerSelection((int)App.SpeakerType.Headphone);
        }

		private void HeadphoneLabel_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
			if (!bSelectingOutput) {
				return;
			}

            // With more than one headphone profile, a context menu opens and
            // onHeadphoneItemClicked finishes the choice. With zero or one profile, the output
            // switches at once.
            Dictionary<String, String> list = the_app.getHeadphoneList();
            if (list.Count > 1)
            {
                ContextMenu menu = the_app.createHeadphoneMenu(list, onHeadphoneItemClicked);
                menu.PlacementTarget = this;
                menu.IsOpen = true;
            }
            else
            {
                ShutdownSpeakerSelection((int)App.SpeakerType.Headphone);
            }
        }

        /// <summary>
        /// Ends selection mode in order: stop the timer, hide the click labels, light only the
        /// chosen output icon, slide the panel back and send the speaker type, then let SetUI
        /// repaint. SetUI sets the icons again from iDeviceType, so its result wins over the
        /// opacities set here.
        /// </summary>
        private void ShutdownSpeakerSelection(int selectedSpeakerType)
        {
		    if (dispatcherTimer != null) {
				dispatcherTimer.Stop();
			}

			InternalLabel.Visibility = Visibility.Hidden;
            ExternalLabel.Visibility = Visibility.Hidden;
            HeadphoneLabel.Visibility = Visibility.Hidden;;
            
            // Headphone lights External_1_Output and External lights External_2_Output.
            Internal_Output.Opacity = selectedSpeakerType == (int)App.SpeakerType.Internal ? 1 : 0;
			External_1_Output.Opacity = selectedSpeakerType == (int)App.SpeakerType.Headphone ? 1 : 0;
            External_2_Output.Opacity = selectedSpeakerType == (int)App.SpeakerType.External ? 1 : 0;
            
            UnscrollSpeakerSelection(selectedSpeakerType);
            SetUI();
        }

        private void InternalLabel_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
			if (!bSelectingOutput) {
				return;
			}
			ShutdownSpeakerSelection((int)App.SpeakerType.Internal);
        }

        /// <summary>
        /// Reverses the 400-pixel slide from Arrow_copy_3_MouseUp over the same 200 ms, with a wait
        /// cursor shown the whole time. It sends the speaker type, sleeps 200 ms on the UI thread,
        /// then asks for parameters. bSelectingOutput is cleared only here, so every way out of the
        /// picker passes through this method.
        /// </summary>
        private void UnscrollSpeakerSelection(int speakerType)
		{
            using (WaitCursor wait = new WaitCursor())
            {
                Double x = Canvas.GetLeft (scrolling);
                TranslateTransform trans = new TranslateTransform();
                scrolling.RenderTransform = trans;
                DoubleAnimation anim1 = new DoubleAnimation(x + 400, x, TimeSpan.FromMilliseconds(200));
                trans.BeginAnimation(TranslateTransform.XProperty, anim1);
                InternalLabel.Cursor = Cursors.Arrow;
                
                the_app.apoCommand (App.ApoCommand.apoPutSpeakerType, speakerType);
                
                Thread.Sleep(200);
                the_app.apoCommand(App.ApoCommand.apoGetParams, 0);
                bSelectingOutput = false;
         }

        }
        
        private void Close_help_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Basic_Minimal_HelpScreen.Visibility = Visibility.Hidden;
            Close_help.Visibility = Visibility.Hidden;
            Close_help_wide.Visibility = Visibility.Hidden;
        }
        
        /// <summary>
        /// Lets the window be dragged by any left-button press that a child element has not already
        /// handled.
        /// </summary>
        private void APO3_basic_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Opens the output picker, and only while power is on. The background image and the
        /// headphone and external labels depend on whether a headset is connected. The panel then
        /// slides 400 pixels right over 200 ms, and the timer starts so later plug changes are
        /// picked up.
        /// </summary>
        private void Arrow_copy_3_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!the_app.bPowerOn)
            {
                return;
            }
            // IsHeadsetConnected returns a nullable value, and null is treated the same as not
            // connected.
            Boolean? hpHeadsetConnected = the_app.IsHeadsetConnected();
            if (hpHeadsetConnected.HasValue && hpHeadsetConnected.Value)
            {
                Uri fileUri = new Uri("Basic_Images/outputselect.png", UriKind.Relative); ALL.Source = new System.Windows.Media.Imaging.BitmapImage(fileUri);
                HeadphoneLabel.Visibility = Visibility.Visible;
                HeadphoneLabel.Cursor = Cursors.Hand;
                ExternalLabel.Visibility = Visibility.Visible;
                ExternalLabel.Cursor = Cursors.Hand;
            } 
            else
            {
                Uri fileUri = new Uri("basic_Images/outputselect_no_hp.png", UriKind.Relative);
                ALL.Source = new System.Windows.Media.Imaging.BitmapImage(fileUri);
                HeadphoneLabel.Visibility = Visibility.Hidden;
                ExternalLabel.Visibility = Visibility.Hidden;
            }

            Double x = Canvas.GetLeft (scrolling);
            TranslateTransform trans = new TranslateTransform();
            scrolling.RenderTransform = trans;
            DoubleAnimation anim1 = new DoubleAnimation(x, x + 400, TimeSpan.FromMilliseconds(200));
            trans.BeginAnimation(TranslateTransform.XProperty, anim1);
            InternalLabel.Visibility = Visibility.Visible;
			InternalLabel.Cursor = Cursors.Hand;
			bSelectingOutput = true;
			// The timer is created and wired once. Later opens only call Start again.
			if (dispatcherTimer == null) {
				dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
				dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
				dispatcherTimer.Interval = new TimeSpan(0,0,1);
			}
			dispatcherTimer.Start();
        }

		/// <summary>
		/// Repeats the headset check every second while the picker is open, so plugging or
		/// unplugging a headset shows or hides the headphone and external labels. The internal
		/// label is left as it is.
		/// </summary>
		private void dispatcherTimer_Tick(object sender, System.EventArgs e)
		{
            Boolean? hpHeadsetConnected = the_app.IsHeadsetConnected();
            if (hpHeadsetConnected.HasValue && hpHeadsetConnected.Value)
            {
                Uri fileUri = new Uri("Basic_Images/outputselect.png", UriKind.Relative); 
                ALL.Source = new System.Windows.Media.Imaging.BitmapImage(fileUri);
                HeadphoneLabel.Visibility = Visibility.Visible;
                HeadphoneLabel.Cursor = Cursors.Hand;
                ExternalLabel.Visibility = Visibility.Visible;
                ExternalLabel.Cursor = Cursors.Hand;
            }
            else
            {
                Uri fileUri = new Uri("basic_Images/outputselect_no_hp.png", UriKind.Relative);
                ALL.Source = new System.Windows.Media.Imaging.BitmapImage(fileUri);
                HeadphoneLabel.Visibility = Visibility.Hidden;
                ExternalLabel.Visibility = Visibility.Hidden;
            }
		}
        /// <summary>
        /// Opacity 0 means off. A press turns the effect on and sends 1, otherwise it turns it off
        /// and sends 0. Nothing happens while power is off. SetUI then reloads parameters and
        /// repaints, so a value the device did not accept is shown as the device reports it.
        /// </summary>
        private void Bass_Boost_MouseUp(object sender, MouseButtonEventArgs e)
        {
            int cmd = 0;
            if (!the_app.bPowerOn)
                return;
            
            if (buttonBassBoost.Opacity == 0) 
            {
                Bass_boost_label.Foreground = yellowColor;
                cmd = 1;
                buttonBassBoost.Opacity = 1;
            }
            else
            {
                Bass_boost_label.Foreground = grayColor;
                buttonBassBoost.Opacity = 0;
            }
            
            the_app.apoCommand (App.ApoCommand.apoPutBassBoost, cmd);
            
            SetUI();
            InvalidateVisual();
            return;
        }

        /// <summary>
        /// Same toggle pattern as bass boost, but sends apoPutTruVolume.
        /// </summary>
        private void Volume_Max_MouseUp(object sender, MouseButtonEventArgs e)
        {
            int cmd;

            cmd = 0;
            if (!the_app.bPowerOn)
                return;
            
            if (buttonVolMax.Opacity == 0) 
            {
                Volume_max_label.Foreground = yellowColor;
                cmd = 1;
                buttonVolMax.Opacity = 1;
            }
            else
            {
                Volume_max_label.Foreground = grayColor;
                buttonVolMax.Opacity = 0;
            }

            the_app.apoCommand(App.ApoCommand.apoPutTruVolume, cmd);
            
            SetUI();
            InvalidateVisual();
            return;
        }

        /// <summary>
        /// Surround and 3D exclude each other: turning surround on clears 3D. Turning surround off
        /// picks the registry key from the 3D state, "UAPO3-3D" if it is lit and "UAPO3-Baseline"
        /// if not. The key is stored before the command. After a 100 ms wait the values are pulled
        /// again for SetUI.
        /// </summary>
        private void Surround_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!the_app.bPowerOn)
                return;

            int cmd = 0;
            String key;
            if (buttonSurround.Opacity == 0) 
            {
                key = "UAPO3-Surround";
                Surround_label.Foreground = yellowColor;
                _3D_label.Foreground = grayColor;
                cmd = 1;
                buttonSurround.Opacity = 1;
                button3D.Opacity = 0;
            }
            else
            {
                Surround_label.Foreground = grayColor;
                buttonSurround.Opacity = 0;

                if (button3D.Opacity == 0)
                {
                    key = "UAPO3-Baseline";
                }
                else
                {
                    key = "UAPO3-3D";
                }
            }

            the_app.SetApoRegistryKey(key);
            the_app.apoCommand (App.ApoCommand.apoPutSurround, cmd);
            Thread.Sleep(100);
            the_app.apoPullValues();

            SetUI();
            InvalidateVisual();
         }

        /// <summary>
        /// Mirrors Surround_MouseUp: turning 3D on clears surround, and turning it off picks
        /// Baseline or Surround from the surround image.
        /// </summary>
        private void _3D_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!the_app.bPowerOn)
                return;

            int cmd = 0;
            String key;

            if (button3D.Opacity == 0) 
            {
                key = "UAPO3-3D";
                _3D_label.Foreground = yellowColor;
                Surround_label.Foreground = grayColor;
                cmd = 1;
                button3D.Opacity = 1;
                buttonSurround.Opacity = 0;
            }
            else
            {
                _3D_label.Foreground = grayColor;
                button3D.Opacity = 0;

                if (buttonSurround.Opacity == 0)
                {
                    key = "UAPO3-Baseline";
                }
                else
                {
                    key = "UAPO3-Surround";
                }
            }

            the_app.SetApoRegistryKey(key);
            the_app.apoCommand (App.ApoCommand.apoPut3D, cmd);
            Thread.Sleep(100);
            the_app.apoPullValues();

            SetUI();
            InvalidateVisual();
        }

        private void Advanced_MouseUp(object sender, MouseButtonEventArgs e)
        {
            the_app.ShowAdvanced();
        }
        
        /// <summary>
        /// Does nothing while the APO is disabled. ON.Opacity is the current power state: if it is
        /// lit, 0 is sent to turn off, otherwise 1. It is public and also called from WndProc with
        /// null arguments, then refreshes the window and the tray icon.
        /// </summary>
        public void PowerButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (!the_app.bAPOEnabled)
            {
                return;
            }
            if (ON.Opacity == 1)
            {
                the_app.apoCommand(App.ApoCommand.apoPutEnable, 0);
            }
            else
            {
                the_app.apoCommand(App.ApoCommand.apoPutEnable, 1);
            }
            SetUI();
            the_app.SetNotificationTrayIconState();
        }

        /// <summary>
        /// Opens help. If the picker is open, it first commits the current device type so the
        /// picker does not stay open under the help screen. Speaker and External go through their
        /// label handlers, which pass the bSelectingOutput check. Any other type is passed straight
        /// through as the speaker type.
        /// </summary>
        public void ___MouseUp(object sender, MouseButtonEventArgs e)
        {
			if (bSelectingOutput) {
				switch (the_app.iDeviceType) {
					case (int)App.Device.Speaker:
						InternalLabel_MouseUp(null, null);
						break;
					case (int)App.Device.Headphone:
						// Closed directly: the label's handler would offer the profile menu instead.
						ShutdownSpeakerSelection((int)App.SpeakerType.Headphone);
						break;
					case (int)App.Device.External:
						ExternalLabel_MouseUp(null, null);
						break;
					default:
						ShutdownSpeakerSelection(the_app.iDeviceType);
						break;
				}
			}

            Basic_Minimal_HelpScreen.Visibility = Visibility.Visible;

            // The help screen follows the window width. The wide variant uses its own close button
            // and hides the version text.
            if (this.Width == 650)
            {
                Basic_Minimal_HelpScreen.Width = 650;
                Close_help.Visibility = Visibility.Hidden;
                Close_help_wide.Visibility = Visibility.Visible;
                Version.Visibility =  Visibility.Hidden;
            }
            else 
            {
                Basic_Minimal_HelpScreen.Width = 630;
                Close_help.Visibility = Visibility.Visible;
                Version.Visibility =  Visibility.Visible;
            }
        }

        private void __MouseUp(object sender, MouseButtonEventArgs e)
        {
            WindowState = System.Windows.WindowState.Minimized;
        }
        
        /// <summary>
        /// With a tray icon, the window is only hidden and iPanel is reset to NONE. Otherwise it is
        /// closed. Setting Handled stops the MouseUp from bubbling further.
        /// </summary>
        private void x_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (App.ShowTaskbarIcon)
            {
                the_app.iPanel = (int)App.ADVPanel.NONE;
                // Do not close when App.ShowTaskbarIcon is true
                Hide();
            }
            else
            {
                Close();
            }
            e.Handled = true;
        }

		/// <summary>
		/// Paints one toggle. A command is sent, with value 1, only when enabling and a command is
		/// given. The default apoNumCommands means no command, and disabling never sends anything
		/// here.
		/// </summary>
		private void SetEnableState(bool enable, FrameworkElement button, TextBlock label, App.ApoCommand command = App.ApoCommand.apoNumCommands)
		{
			button.Opacity = enable ? 1 : 0;
			label.Foreground = enable ? yellowColor : grayColor;
			if (enable && (command != App.ApoCommand.apoNumCommands))
				the_app.apoCommand(command, 1);
		}

		/// <summary>
		/// Brings every control into line with the device. It handles the first launch and headset
		/// fallbacks, stores the op-mode key and pulls parameters, reads effect states from the
		/// parameters and registry, then paints the power-on or power-off look. The toggle
		/// handlers, power button and output selection all call it after changing state.
		/// </summary>
		public void SetUI()
        {    
            bool bSurround = false;
            bool b3D = false;
            bool bVolMax = false;
            bool bBassBoost = false;
            String apo3Val;
            Object regVal = null;
            // Starts from the App's speaker string. It is compared with "Headphones" and
            // "Internal" below and also prefixes the registry value name.
            String DefaultOutput = the_app.SpeakerString;

			// A missing FirstLaunchCompleted value marks the very first run. It is written as 0 so
			// this block never runs again. Registry errors are swallowed so the UI still updates.
			// The key is read read-only, so a standard user can read it, and opened for writing
			// only to store the value.
			using (RegistryKey key = App.GetAppRegKey(false) ?? App.GetAppRegKey(true)) {
				if (key != null) {
					try {
						regVal = key.GetValue("FirstLaunchCompleted");
						if (regVal == null) {
                            // very first launch, pick Headphone if plugged in
                            var bPluggedIn = the_app.IsHeadsetConnected();
                            if (bPluggedIn != null && bPluggedIn.Value == true)
                            {
                                the_app.apoCommand(App.ApoCommand.apoPutSpeakerType, (int)App.SpeakerType.Headphone);
                                DefaultOutput = "Headphones";
                            }
							// The first-run marker is written only in this branch, so the
							// headphone default runs at most once per registry key.
							using (RegistryKey writableKey = App.GetAppRegKey(true)) { writableKey.SetValue("FirstLaunchCompleted", 0); }
						}
                    }
					catch (Exception) { }
				}
			}

            Boolean? bHeadsetPluggedIn;
            // If Basic GUI launched and Speaker Type == "Headphones" but device not plugged in
            // change speaker type to "Internal"
            bHeadsetPluggedIn = the_app.IsHeadsetConnected();
            // Null counts as unplugged, so a saved headphone output falls back to internal when no
            // headset can be confirmed.
            if (bHeadsetPluggedIn == null || bHeadsetPluggedIn.Value == false)
            {
                if (DefaultOutput == "Headphones")
                {
                    the_app.apoCommand(App.ApoCommand.apoPutSpeakerType, (int)App.SpeakerType.Internal);
                    DefaultOutput = "Internal";
                }
            }
            // If Basic GUI has been just launched and the Headphone device is plugged in,
            // switch the output to headphones.
            if (the_app.JustLaunched == true)
            {
                // turn on headphone output
                if (bHeadsetPluggedIn != null && bHeadsetPluggedIn.Value == true && DefaultOutput != "Headphones")
                {
                    the_app.apoCommand(App.ApoCommand.apoPutSpeakerType, (int)App.SpeakerType.Headphone);
                    DefaultOutput = "Headphones";
                }
            }

            // Clear the first launch flag
            the_app.JustLaunched = false;

            // Stores the current op-mode name and pulls values, so bPowerOn and apoParams are
            // current before anything below reads them.
            the_app.SetApoRegistryKey(the_app.apoEndpoint.OpMode.Name);
			the_app.apoPullValues();	

			if (the_app.bPowerOn)
			{
                // Volume max and bass boost come straight from the device parameters; a value of
                // exactly 1 means on.
                bVolMax = the_app.apoParams[(int)App.ParamId.PS2_EFFECT_VOL] == 1;
                bBassBoost = the_app.apoParams[(int)App.ParamId.PS2_EFFECT_BASS_BOOST] == 1;


                try
                {
                    // Opened read-only so that a standard user can read it; created only when missing.
                    using (RegistryKey key = App.GetAppRegKey(false) ?? App.GetAppRegKey(true))
                    {
                        if (key != null)
                        {
                            // The value name is the output plus the endpoint path, for example
                            // "Internal." followed by the path. A missing value returns the
                            // default 0, which selects the per-output-type defaults.
                            String regPath = DefaultOutput + "." + the_app.apoEndpoint.RegistryPath;
                            try
                            {
                                regVal = key.GetValue(regPath, 0);
							}
							catch (Exception) { }

							if (regVal.Equals(0))
							{
                                App.OutType outType = the_app.CurrentOutputType;
								b3D = the_app.Is3DDefaultOn(outType);
								bSurround = the_app.IsSurroundDefaultOn(outType);
							}
							else
							{
								apo3Val = regVal.ToString();
								// Matches need an index above 0. "UAPO3-3D" gives 6, so 3D is on.
								// "UAPO3-Baseline" matches neither of the first two, and Baseline
								// is found at 6, so both stay off. Any other string without
								// Baseline past position 0 turns surround on. 3D is tested first,
								// so a value containing both words turns on 3D.
								if (apo3Val.IndexOf("3D") > 0)
								{
									b3D = true;
								}
								else if (apo3Val.IndexOf("Surround") > 0)
								{
									bSurround = true;
								}
								else if (apo3Val.IndexOf("Baseline") <= 0)
								{
									// Not Baseline
									bSurround = true;
								}	
							}
						}
					}
				}
				catch (Exception) { }

                // SetEnableState sends 1 only for an enabled effect. The next two lines then send
                // both states, including 0 for a disabled one, so the device always receives both.
                // An enabled effect therefore gets its command twice.
                SetEnableState(bSurround, buttonSurround, Surround_label, App.ApoCommand.apoPutSurround);
                SetEnableState(b3D, button3D, _3D_label, App.ApoCommand.apoPut3D);
                
                the_app.apoCommand(App.ApoCommand.apoPutSurround, bSurround ? 1 : 0);
                the_app.apoCommand(App.ApoCommand.apoPut3D, b3D ? 1 : 0);
       
				// No command is passed here: these two values were just read from the device.
				SetEnableState(bVolMax, buttonVolMax, Volume_max_label);
				SetEnableState(bBassBoost, buttonBassBoost, Bass_boost_label);

				Separator_line.Opacity = 1;
            }
			else
			{
				// Power off: all four effect images go dark, the separator dims to 0.35 and the
				// labels turn gray.
				FrameworkElement[] fes = { button3D, buttonSurround, buttonVolMax, buttonBassBoost };
				
				foreach (FrameworkElement fe in fes) { fe.Opacity = 0; }
				
				Separator_line.Opacity = .35;

				TextBlock[] tbs = { _3D_label, Surround_label, Volume_max_label, Bass_boost_label };
				
				foreach(TextBlock tb in tbs) {tb.Foreground = grayColor;} 
			}			
			
			// Power on: the power and advanced images light up, and the output icon follows
			// iDeviceType, with Omni shown as internal. The volume label reads Volume_max for
			// internal and volume_leveling otherwise. A device type outside these cases leaves the
			// icons as they were. The return skips the power-off painting below.
			if (the_app.bPowerOn)
			{
				ON.Opacity = 1;
				buttonAdvanced.Opacity = 1;
				Advanced_label.Foreground = orangeColor;
			
				int iDevice = the_app.iDeviceType;

				switch (iDevice) {
					case (int)App.Device.Speaker:
					case (int)App.Device.Omni:
						Internal_Output.Opacity = 1;
						External_1_Output.Opacity = 0;
                        External_2_Output.Opacity = 0;
                        Volume_max_label.Text = the_app.rm.GetString("Volume_max");
						break;
					case (int)App.Device.Headphone:
						Internal_Output.Opacity = 0;
						External_1_Output.Opacity = 1;
						External_2_Output.Opacity = 0;
                        Volume_max_label.Text = the_app.rm.GetString("volume_leveling");
                        break;
                    case (int)App.Device.External:
                        Internal_Output.Opacity = 0;
                        External_1_Output.Opacity = 0;
                        External_2_Output.Opacity = 1;
                        Volume_max_label.Text = the_app.rm.GetString("volume_leveling");
						break;
				}
				return;
			}
			
			// Power off: every image here is cleared, then the current device's icon is dimmed to
			// half. Bass boost was already cleared above.
			FrameworkElement[] fe2s = { ON, buttonAdvanced, button3D, buttonSurround, buttonVolMax, Internal_Output, External_1_Output, External_2_Output };
				
			foreach (FrameworkElement fe in fe2s) { fe.Opacity = 0; }
			
			Advanced_label.Foreground = grayColor;
			
			// Make APO selector dimmed at Power-Off
			int iDev = the_app.iDeviceType;

			switch (iDev) {
				case (int)App.Device.Speaker:
				case (int)App.Device.Omni:
					Internal_Output.Opacity = .5;
					Volume_max_label.Text = the_app.rm.GetString("Volume_max");
					break;
				case (int)App.Device.Headphone:
					External_1_Output.Opacity = .5;
					Volume_max_label.Text = the_app.rm.GetString("volume_leveling");
					break;
				case (int)App.Device.External:
					External_2_Output.Opacity = .5;
					Volume_max_label.Text = the_app.rm.GetString("volume_leveling");
					break;
			}
        }

        /// <summary>
        /// Closing this window ends the whole app through CloseTheApp.
        /// </summary>
        private void onBasicClosed(object sender, EventArgs e)
        {
            the_app.CloseTheApp();	
        }
    }


}
