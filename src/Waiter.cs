/*
 * Runs an endless once-per-second check that, while started, flags home.ip for logout when more
 * than App.mp.m_nTimeOut seconds have passed since its last recorded action. Reaching the limit
 * also stops the check, so start must be called again to rearm it.
 */
using MaintenanceLog.Views;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MaintenanceLog
{
    class Waiter
    {
        static bool bRun = false;
        public Waiter()
        {
            
        }
        public static async void run()
        {
            while (true)
            {
                if (bRun)
                {
                    TimeSpan ts = new TimeSpan(0, 0, App.mp.m_nTimeOut);
                    // With m_nTimeOut 300, logout is flagged on the first tick more than 300
                    // seconds after m_dtLastAction.
                    if ((home.ip.m_dtLastAction+ts) < DateTime.Now)
                    {
                        home.ip.m_bLogOut = true;
                        bRun = false;
                    }
                }
                await Task.Delay(1000);
            }
        }
        public static void start()
        {
            bRun = true;
        }
        public static void stop()
        {
            bRun = false;
        }
    }
    
}
