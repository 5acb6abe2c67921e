// Stand-in for the installation's device table (be.teletask.nbtfile.doip), which the real
// program reads from a project file: only the members that Log_DataNet2 uses.
using System.Collections.Generic;

namespace be.teletask.nbtfile.doip
{
    /// <summary>
    /// The central units of an installation, keyed by serial number.
    /// </summary>
    public class DoipTable
    {
        public SortedList<string, CentralUnit> centrales = new SortedList<string, CentralUnit>();
    }

    /// <summary>
    /// A central unit: its serial number, name, address and base port.
    /// </summary>
    public class CentralUnit
    {
        public string mSerialNr;
        public string mName;
        public string mIpAdres;
        public int mPortNr;
    }

    /// <summary>
    /// A device address as it stands in a log field, in three parts.
    /// </summary>
    public class Device
    {
        private string[] _parts;

        public Device(string[] parts, DoipTable doip)
        {
            _parts = parts;
        }

        public override string ToString()
        {
            return string.Join("/", _parts);
        }
    }
}
