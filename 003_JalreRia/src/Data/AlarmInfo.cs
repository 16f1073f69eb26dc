/*
 * Alarm record whose text, date and time are preformatted strings, plus an IsVorlarm flag. All
 * values are set once by the constructor and exposed through read-only properties. The three
 * string constants are navigation parameter keys for showing, creating and closing an alarm.
 */
using System;
using System.Windows;
using System.Runtime.CompilerServices;
using Wpf = System.Windows.Controls;

namespace JalreRia.Data
{
    public class AlarmInfo
    {
        public const string SHOW_NAVIGATION_PARAMETER = "ShowAlarm";
        public const string CREATE_NAVIGATION_PARAMETER = "CreateAlarm";
        public const string CLOSE_NAVIGATION_PARAMETER = "CloseAlarm";

        //Property _alarmText
        private string _alarmText;
        public string AlarmText
        {
            get { return _alarmText; }
        }

        //Property _alarmDate
        private string _alarmDate;
        public string AlarmDate
        {
            get { return _alarmDate; }
        }

        //Property _alarmTime
        private string _alarmTime;
        public string AlarmTime
        {
            get { return _alarmTime; }
        }

        //Property _isVorlarm
        private bool _isVorlarm = true;
        public Boolean IsVorlarm
        {
            get { return _isVorlarm; }
        }


        //Konstruktor
        public AlarmInfo(string alarmText, string alarmDate, string alarmTime, Boolean isVorlarm)
        {
            this._alarmText = alarmText;
            this._alarmDate = alarmDate;
            this._alarmTime = alarmTime;
            // This assignment replaces the field initializer true, so that default never survives
            // construction.
            _isVorlarm = isVorlarm;
        }
    }
}
