/*
 * Names an NC function call and holds its named parameters in a dictionary created on first read,
 * so Parameters never returns null.
 */
using System.Collections.Generic;

namespace CAMData.CAMGeometry
{
    public class NCEvent
    {
        private Dictionary<string, object> _Parameters;

        public string FunctionName { get; set; }

        public Dictionary<string, object> Parameters
        {
            get
            {
                if (_Parameters == null)
                {
                    _Parameters = new Dictionary<string, object>();

                }
                return _Parameters;
            }
        }

        /// <summary>
        /// Callers outside the class must supply a name.
        /// </summary>
        private NCEvent() { }
        public NCEvent(string Name)
        {
            FunctionName = Name;
        }

    }
}
