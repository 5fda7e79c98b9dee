/*
 * Defines an ApplicationException that carries two boolean flags and a message box icon for the
 * catching code to read.
 */
using System;
using System.Windows.Forms;

namespace LibraryException
{
    public class ContinueException : ApplicationException
    {
        public bool Screen = false;
        public bool Write = false;
        /// <summary>
        /// Asterisk is used unless the thrower sets another icon.
        /// </summary>
        public MessageBoxIcon MsgBoxIcon = MessageBoxIcon.Asterisk;
        //constructores
        public ContinueException() 
        { 

        }
        public ContinueException(string message)
            : base(message)
        {
           
        }

    }

}
