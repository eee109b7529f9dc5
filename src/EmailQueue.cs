/*
 * Plain record of one queued email, with an id, a date, recipient, subject, body and a status
 * string, all held as public fields.
 */
using System;
using Xamarin.Forms.Xaml;

namespace MaintenanceLog
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public class EmailQueue
    {
        public int DOC_ID;
        public DateTime Date;
        public string To;
        public string Subject;
        public string Body;
        public string Status;
        
    }
}
