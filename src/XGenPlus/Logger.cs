/*
 * Forwards log text to whatever handlers are subscribed to MessageListener, and one overload also
 * writes the line to a given stream. Deriving from MarshalByRefObject lets code in another app
 * domain call it by reference.
 */
using System;
using System.IO;
 
namespace XGenPlus
{
    #region EnumsAndDelegates
    #endregion

    public class Logger : MarshalByRefObject
    {
        #region Member Variables
        #endregion

        #region Properties
        public delegate void MessageListenerDelegate(string message);

        public event MessageListenerDelegate MessageListener;
        #endregion

        #region Methods
        public void Write(string s, StreamWriter sw)
        {
            MessageListener(s);
            sw.WriteLine(s);
        }

        public void Write(string s)
        {
            MessageListener(s);
        }
        #endregion
    } // End class
} // End namespace
