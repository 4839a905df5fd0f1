/*
 * Shows a tray icon with animated frames and balloon tips while an operation runs, then shows a
 * final result balloon. Show must be called first. It creates the icon, shows the start balloon
 * when the timeout is positive, and starts a background task that swaps icon frames. Dispose stops
 * that task and waits for it, switches the text to the end or error message, and shows it. It may
 * then block until the user reacts or the balloon times out. Message text is looked up through
 * Language.GetText using keys from Strings.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows.Forms;

using JaldaRel.Utils;

namespace JaldaRel.OutlookFoldersBackup
{
    class TrayIconAndNotifications : IDisposable
    {
        /// <summary>
        /// Dispose sets this event to end the animation loop.
        /// </summary>
        ManualResetEvent stopAnimation_;
        Task animation_;
        NotifyIcon notify_;
        bool failed_ = false;
        public string AppTitle { get; set; }
        /// <summary>
        /// Needs at least four entries, read by the properties below: section, start format, end
        /// format and error key.
        /// </summary>
        public string[] Strings { get; set; }
        public string MessageSection { get { return Strings[0]; } }
        public string StartMessageFormat { get { return Strings[1]; } }
        public string EndMessageFormat { get { return Strings[2]; } }
        public string ErrorMessage { get { return Strings[3]; } }
        public string MessageParam { get; set; }
        /// <summary>
        /// Key is the balloon text in reduced mode. Value is passed to Process.Start when that
        /// balloon is clicked.
        /// </summary>
        public KeyValuePair<string, string> TodaysAdv { get; set; }
        /// <summary>
        /// When true, and the final balloon was not clicked within two seconds, Dispose also waits
        /// for it to close.
        /// </summary>
        public bool WaitEnd { get; set; }
        public bool Failed
        {
            get
            {
                return failed_;
            }
            set
            {
                failed_ = value;
            }
        }
        bool finished_ = false;
        int balloonTipTimeOut_;
        
        /// <summary>
        /// The timeout is in seconds and is multiplied by 1000 for ShowBalloonTip. Zero or less
        /// shows no balloons and adds no click handler.
        /// </summary>
        public void Show(int notificationTimout, bool fullMode)
        {
            balloonTipTimeOut_ = notificationTimout;
            fullMode_ = fullMode;
            finished_ = false;
            
            stopAnimation_ = new ManualResetEvent(false);
            notify_ = new NotifyIcon();
            notify_.Text = formattedNotifyIconText();
            notify_.BalloonTipClicked += notify_BalloonTipClicked;
            if (balloonTipTimeOut_ > 0)
                notify_.MouseClick += (object s, MouseEventArgs e) =>
                {
                    notify_.ShowBalloonTip(balloonTipTimeOut_ * 1000, AppTitle, balloonTipText(), ToolTipIcon.Info);
                };
            notify_.Icon = JaldaRel.OutlookFoldersBackup.Properties.Resources.MainIcon;
            notify_.Visible = true;
            if (balloonTipTimeOut_ > 0)
                notify_.ShowBalloonTip(balloonTipTimeOut_ * 1000, AppTitle, balloonTipText(), ToolTipIcon.Info);
            animation_ = Task.Factory.StartNew(() =>
              {
                  Queue<Icon> aniIcons = new Queue<Icon>(6);
                  aniIcons.Enqueue(JaldaRel.OutlookFoldersBackup.Properties.Resources.Frame1);
                  aniIcons.Enqueue(JaldaRel.OutlookFoldersBackup.Properties.Resources.Frame2);
                  aniIcons.Enqueue(JaldaRel.OutlookFoldersBackup.Properties.Resources.Frame3);
                  aniIcons.Enqueue(JaldaRel.OutlookFoldersBackup.Properties.Resources.Frame4);
                  aniIcons.Enqueue(JaldaRel.OutlookFoldersBackup.Properties.Resources.Frame5);
                  aniIcons.Enqueue(JaldaRel.OutlookFoldersBackup.Properties.Resources.Frame6);
                  // WaitOne with a 100 ms timeout paces the frames. Dequeuing and re-enqueuing
                  // cycles the six frames, about once every 600 ms, until the event is set.
                  while (!stopAnimation_.WaitOne(100))
                  {
                      notify_.Icon = aniIcons.Dequeue();
                      aniIcons.Enqueue(notify_.Icon);
                  }
                  // Leaves the first frame showing once the animation stops.
                  this.notify_.Icon = JaldaRel.OutlookFoldersBackup.Properties.Resources.Frame1;
              }, TaskCreationOptions.LongRunning);
        }
        
        /// <summary>
        /// If Show was never called, this only marks the run as finished.
        /// </summary>
        public void Dispose()
        {
            // Set first so that balloonTipText returns the end or error message instead of the
            // start text.
            finished_ = true;
            if (notify_ != null)
            {
                stopAnimation_.Set();
                // The animation sets the icon until it stops, so it must end before the icon is disposed.
                animation_.Wait();
                ManualResetEvent mr = new ManualResetEvent(false);
                notify_.MouseClick += (object s, MouseEventArgs e) =>
                {
                    mr.Set();
                };

                // Removed so that clicking the final balloon does not start TodaysAdv.Value.
                notify_.BalloonTipClicked -= notify_BalloonTipClicked;
                if (balloonTipTimeOut_ > 0)
                {
                    notify_.BalloonTipClicked += (object s, EventArgs e) =>
                        {
                            mr.Set();
                        };
                    notify_.ShowBalloonTip(balloonTipTimeOut_ * 1000, AppTitle, balloonTipText(), failed_ ? ToolTipIcon.Error : ToolTipIcon.Info);
                    // Waits up to two seconds for a click on the icon or the balloon. Only if none
                    // came and WaitEnd is set does it also wait for the balloon to close, for at
                    // most the timeout.
                    if (!mr.WaitOne(2000) && WaitEnd) 
                    {
                        notify_.BalloonTipClosed += (object s, EventArgs e) =>
                        {
                            mr.Set();
                        };
                        mr.WaitOne(balloonTipTimeOut_ * 1000);
                    }
                }
                notify_.Visible = false;
                notify_.Dispose();
                mr.Dispose();
                stopAnimation_.Dispose();
            }
        }

        bool fullMode_ = true;

        void notify_BalloonTipClicked(object sender, EventArgs e)
        {
            // Only the reduced-mode balloon shows TodaysAdv, so clicks in full mode do nothing.
            if (!fullMode_ 
                && !String.IsNullOrEmpty(TodaysAdv.Value))
                Process.Start(TodaysAdv.Value);
        }

        string balloonTipText()
        {
            if (!finished_)
            {
                if(fullMode_)
                    return String.Format(Language.GetText(MessageSection, StartMessageFormat), MessageParam);
                else
                    return TodaysAdv.Key;
            }
            else
            {
                if (!failed_)
                    return String.Format(Language.GetText(MessageSection, EndMessageFormat), MessageParam);
                else
                    return Language.GetText(MessageSection, ErrorMessage);
            }
        }

        /// <summary>
        /// The parameter is trimmed to fit the 63-character limit. For a 30-character format, 27
        /// characters are fixed and 36 remain, so a 50-character parameter becomes its first 33
        /// characters plus "...", giving exactly 63.
        /// </summary>
        string formattedNotifyIconText()
        {
            var fmt = Language.GetText(MessageSection, StartMessageFormat);
            var fll = fmt.Length - 3; //- "{0}"
            var len = 63 - fll; // - 64 symbol max for notify icon text
            if (len >= 4) // 4 - minimal length of parameter + "..." when shown = "1..."
            {
                var txt = MessageParam.Length <= len ? MessageParam : MessageParam.Substring(0, len-3) + "...";
                return String.Format(fmt, txt);
            }
            else
            {
                // When the format leaves fewer than 4 characters, the parameter is dropped and an
                // empty pair of double quotes with its trailing space is removed. Text still over
                // 63 characters is cut to 60 plus "...".
                var txt = String.Format(fmt, "").Replace("\"\" ", "");
                if (txt.Length > 63)
                    return txt.Substring(0, 60) + "...";
                else
                    return txt;
            }
        }
    }
}
