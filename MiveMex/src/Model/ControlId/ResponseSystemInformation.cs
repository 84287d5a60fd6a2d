/*
 * Models a system-information reply as a tree of records. The root holds uptime, memory, license,
 * biometrics and network blocks, plus serial, version, device id, an int time and an online flag.
 * Memory splits into disk and ram, each with int free and total figures. Every nested type has a
 * parameterless constructor and settable properties, so any block left unset stays null.
 */
namespace MiveMex.Model.ControlId
{
    public class ResponseSystemInformation
    {
        /// <summary>
        /// The property shares its name with its lower-case type uptime, and C# resolves each use
        /// from context.
        /// </summary>
        public uptime uptime { get; set; }
        public int time { get; set; }
        public memory memory { get; set; }
        public license license { get; set; }
        public biometrics biometrics { get; set; }
        public network network { get; set; }
        public string serial { get; set; }
        public string version { get; set; }
        /// <summary>
        /// Stored as a string here, not as a number.
        /// </summary>
        public string device_id { get; set; }
        public bool online { get; set; }
        public ResponseSystemInformation() { }
    }
    public class uptime
    {
        public int days { get; set; }
        public int hours { get; set; }
        public int minutes { get; set; }
        public int seconds { get; set; }
        public uptime() { }
    }

    public class network
    {
        public string ip { get; set; }
        public string netmask { get; set; }
        public string gateway { get; set; }
        public string mac { get; set; }
        public bool dhcp { get; set; }
        public network() { }
    }

    public class biometrics
    {
        public int max_num_records { get; set; }
        public int max_possible_num_records { get; set; }
        public biometrics() { }
    }

    public class memory
    {
        public disk disk { get; set; }
        public ram ram { get; set; }
        public memory() { }
    }

    public class disk
    {
        public int free { get; set; }
        public int total { get; set; }
        public disk() { }
    }

    public class ram
    {
        public int free { get; set; }
        public int total { get; set; }
        public ram() { }
    }

    public class license
    {
        public int users { get; set; }
        public int device { get; set; }
        public string type { get; set; }
        public license() { }
    }
}
