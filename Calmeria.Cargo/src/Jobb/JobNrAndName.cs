/*
 * Read-only pair of a job number, stored as its decimal text, and a name. The empty constructor
 * leaves both null.
 */
using System;
using SupportLibrary.SupportLib;
namespace Calmeria.Cargo.Jobb
{
    [Serializable]
    public class JobNrAndName
    {
        public JobNrAndName() { }

        public JobNrAndName(long nr, string name)
        {
            Nr = nr.ToString();
            Name = name;
        }

        public string Nr { get;  }
        public string Name { get; }
    }
}
