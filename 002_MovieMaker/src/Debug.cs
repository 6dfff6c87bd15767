/*
 * Writes debug messages to the console while a string flag equals "1".
 */
using System;

namespace Movie_Maker
{
    public class Debug
    {
        /// <summary>
        /// Any other value makes Write2Console print nothing.
        /// </summary>
        private string DebugAllowed = "1";

        public Debug ()
        {

        }

        public void Write2Console(string value)
        {
            if (DebugAllowed == "1")
            {
                Console.WriteLine(value);
            }
        }
    }
}
