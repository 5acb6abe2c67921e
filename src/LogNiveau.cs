using System;
using System.Collections.Generic;
using be.teletask.nbtfile.doip;

namespace Log_DataNet2
{
    /// <summary>
    /// The level of a log entry, shown in the grid's Logniveau column.
    /// </summary>
    public class LogNiveau
    {
        private char _code;
        private string _description;

        /// <summary>
        /// The kinds of "L" lines, keyed by the first character of field 2.
        /// </summary>
        public static Dictionary<char, LogNiveau> LogDictionary = new Dictionary<char, LogNiveau>
        {
            { 'I', new LogNiveau('I', "Input") },
            { 'O', new LogNiveau('O', "Output") },
            { 'A', new LogNiveau('A', "Access") }
        };

        public LogNiveau(char code, string description)
        {
            _code = code;
            _description = description;
        }

        /// <summary>
        /// Five values for fields 3 to 7: a field of three comma parts becomes a Device, any other
        /// field stays its text and a missing field gives null.
        /// </summary>
        public Object[] GetParameterConverted(string[] logArray, DoipTable doip)
        {
            Object[] parameters = new Object[5];
            for (int i = 0; i < parameters.Length && i + 3 < logArray.Length; i++)
            {
                string[] tempArray = logArray[i + 3].Split(new char[] { ',' });
                if (tempArray.Length == 3)
                    parameters[i] = new Device(tempArray, doip);
                else
                    parameters[i] = logArray[i + 3];
            }
            return parameters;
        }

        public override string ToString()
        {
            return _description;
        }
    }
}
