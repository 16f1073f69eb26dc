/*
 * Message entry whose text, date, time and background are strings fixed at construction.
 * MessageIndex is the only member that can change afterwards. The three constants are navigation
 * parameter keys for showing, editing and deleting a message.
 */
using System.Windows;
using System.Runtime.CompilerServices;
using Wpf = System.Windows.Controls;

namespace JalreRia.Data
{
    public class CatastropheMessage
    {
        public const string SHOW_NAVIGATION_PARAMETER = "ShowMessage";
        public const string EDIT_NAVIGATION_PARAMETER = "EditMessage";
        public const string DELETE_NAVIGATION_PARAMETER = "DeleteMessage";

        //Property _messageText
        private string _messageText;
        public string MessageText
        {
            get { return _messageText; }
        }

        //Property _messageDate
        private string _messageDate;
        public string MessageDate
        {
            get { return _messageDate; }
        }

        //Property _messageTime
        private string _messageTime;
        public string MessageTime
        {
            get { return _messageTime; }
        }

        //Property _messageBackground
        private string _messageBackground;
        public string MessageBackground
        {
            get { return _messageBackground; }
        }

        //Property _messageIndex
        private int _messageIndex;
        /// <summary>
        /// This is the only settable property, so a holder can change the index without rebuilding
        /// the message.
        /// </summary>
        public int MessageIndex
        {
            get { return _messageIndex; }
            set
            {
                _messageIndex = value;
            }
        }

        //Konstruktor
        public CatastropheMessage(string messageText, string messageDate, string messageTime, string bgColor, int messageIndex)
        {
            this._messageText = messageText;
            this._messageDate = messageDate;
            this._messageTime = messageTime;
            // The color is stored as the given string without parsing or checking, so any value
            // the caller passes reaches MessageBackground unchanged.
            this._messageBackground = bgColor;
            this._messageIndex = messageIndex;
        }
    }
}
