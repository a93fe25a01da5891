/*
 * Immutable record of a job number, a name and five Pfelt numbers. All seven values are set once
 * by the only constructor.
 */
using System;
using SupportLibrary.SupportLib;
namespace Calmeria.Cargo.Jobb
{
    [Serializable]
    public class JobNrAndNameWithPfields
    {
        /// <summary>
        /// These readonly fields change only inside the constructor. With no parameterless
        /// constructor, every instance carries exactly the values passed, nulls included.
        /// </summary>
        readonly long _nr;
        readonly string _name;
        readonly string _pfelt1Nr;
        readonly string _pfelt2Nr;
        readonly string _pfelt3Nr;
        readonly string _pfelt4Nr;
        readonly string _pfelt5Nr;
        public JobNrAndNameWithPfields(long nr, string name, string pfelt1Nr, string pfelt2Nr, string pfelt3Nr, string pfelt4Nr, string pfelt5Nr)
        {
            _nr = nr;
            _name = name;
            _pfelt1Nr = pfelt1Nr;
            _pfelt2Nr = pfelt2Nr;
            _pfelt3Nr = pfelt3Nr;
            _pfelt4Nr = pfelt4Nr;
            _pfelt5Nr = pfelt5Nr;
        }
        /// <summary>
        /// Nr stays a long here, unlike JobNrAndName, which stores the number as text.
        /// </summary>
        public long Nr { get { return _nr; } }
        public string Name { get { return _name; } }
        public string Pfelt1Nr { get { return _pfelt1Nr; } }
        public string Pfelt2Nr { get { return _pfelt2Nr; } }
        public string Pfelt3Nr { get { return _pfelt3Nr; } }
        public string Pfelt4Nr { get { return _pfelt4Nr; } }
        public string Pfelt5Nr { get { return _pfelt5Nr; } }
    }
}
