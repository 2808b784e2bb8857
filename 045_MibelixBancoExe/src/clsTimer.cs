/*
 * Drives the idle lock countdown shown in the main window. Start creates a fresh
 * System.Timers.Timer that counts the configured minutes down in two-second steps and calls
 * MainWin.IdleTimer at zero. Reset refills the remaining time, and Stop halts the timer. Init only
 * prepares the display, and a setting that equals NichtVorhanden hides the display.
 */
using System;
using System.Windows;
using Mibelix.Banco.Option;

namespace Mibelix.Banco.Exe
{
    internal static class clsTimer
    {
        private static System.Timers.Timer mTimer;
        private static TimeSpan mTimeLeft;
        private const int INTERVAL = 2;

        public static void Init()
        {
            int time = BralaLia.Setting.SperrenNach;
            if (time == (int)BralaLia.SperrenTyp.NichtVorhanden)
            {
                //Ribbon-Anzeige ausblenden (gibt es nicht in der neuen Version)
                Global.MainWin.grpSperren.Visibility = Visibility.Hidden;
                Global.MainWin.ribbon.Margin = new Thickness(0);
            }
            else
            {
                // Values outside 0 to 90 are treated as Nie.
                if (time < 0 || time > 90)
                {
                    time = (int)BralaLia.SperrenTyp.Nie;
                }
                if (time == (int)BralaLia.SperrenTyp.Nie)
                {
                    SetTextDeaktiviert();
                }
                else
                {
                    Global.MainWin.SetTimerText("");
                }
            }
        }

        public static void Start()
        {
            // A running timer is left alone, so a repeated Start does not restart the countdown.
            if (mTimer != null && mTimer.Enabled) return;

            int time = BralaLia.Setting.SperrenNach;
            // Only 1 to 98 minutes start a countdown; any other value shows "deaktiviert".
            if (time > 0 && time < 99)
            {
                Log.Add("Timer Start: " + time);
                Global.MainWin.grpSperren.Visibility = Visibility.Visible;
                mTimeLeft = new TimeSpan(0, time, 0);

                mTimer = new System.Timers.Timer();
                mTimer.Interval = 1000 * INTERVAL; // msec
                mTimer.Elapsed += Timer_Elapsed;
                mTimer.Start();

                Global.MainWin.SetTimerText(mTimeLeft);
            }
            else
            {
                SetTextDeaktiviert();
            }
        }

        private static void SetTextDeaktiviert()
        {
            Global.MainWin.SetTimerText("deaktiviert");
        }

        private static void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        { 
            if (mTimeLeft.TotalMinutes > 0)
            {
                // Each tick removes INTERVAL seconds. For example, 5 minutes reach zero after 150
                // ticks, and then the timer stops and the idle handler runs once.
                mTimeLeft = mTimeLeft.Subtract(new TimeSpan(0, 0, INTERVAL));
                if (mTimeLeft.TotalMinutes <= 0)
                {
                    mTimer.Stop();
                    Global.MainWin.SetTimerText("");
                    Global.MainWin.IdleTimer();
                }
                else
                {
                    Global.MainWin.SetTimerText(mTimeLeft);
                }
            }
        }

        public static void Reset()
        {
            if (mTimer != null)
            {
                // Refills the full time from the current setting; it does nothing before the first
                // Start.
                mTimeLeft = new TimeSpan(0, BralaLia.Setting.SperrenNach, 0);
                Global.MainWin.SetTimerText(mTimeLeft);
            }
        }

        public static void Stop()
        {
            if (mTimer != null)
            {
                mTimer.Stop();
                // The handler is removed so the stopped timer cannot call back; Start then builds
                // a new timer.
                mTimer.Elapsed -= Timer_Elapsed;
            }
            if (BralaLia.Setting.SperrenNach > 0)
            {
                Global.MainWin.SetTimerText("");
            }
            else
            {
                SetTextDeaktiviert();
            }
        }
    }
}
