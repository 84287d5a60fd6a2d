// Stand-in for the NmeaParser library (GPS NMEA 0183 sentences from a serial receiver), which no registry here
// serves. It reads lines from the serial port, checks their checksum and parses the RMC, GGA, GLL, GSA and GSV
// sentences into the fields the Integrador reads (position, speed, altitude). Only the members its callers use.
using System;
using System.Globalization;
using System.IO.Ports;
using System.Threading.Tasks;
using NmeaParser.Nmea;

namespace NmeaParser
{
    public class NmeaMessageReceivedEventArgs : EventArgs
    {
        public NmeaMessageReceivedEventArgs(NmeaMessage message)
        {
            Message = message;
        }

        public NmeaMessage Message { get; }
    }

    /// <summary>
    /// A receiver on a serial port: each complete sentence read raises MessageReceived.
    /// </summary>
    public class SerialPortDevice
    {
        private readonly SerialPort port;

        public event EventHandler<NmeaMessageReceivedEventArgs> MessageReceived;

        public SerialPortDevice(SerialPort port)
        {
            this.port = port;
        }

        public SerialPort Port => port;

        public Task OpenAsync()
        {
            return Task.Run(() =>
            {
                port.NewLine = "\n";
                port.Open();
                port.DataReceived += (s, e) =>
                {
                    try
                    {
                        while (port.IsOpen && port.BytesToRead > 0)
                            OnLine(port.ReadLine());
                    }
                    catch (TimeoutException) { }
                    catch (InvalidOperationException) { }
                };
            });
        }

        public Task CloseAsync()
        {
            return Task.Run(() => port.Close());
        }

        internal void OnLine(string line)
        {
            var message = NmeaMessage.Parse(line);
            if (message != null)
                MessageReceived?.Invoke(this, new NmeaMessageReceivedEventArgs(message));
        }
    }
}

namespace NmeaParser.Nmea
{
    /// <summary>
    /// One sentence: "$TTMMM,field,...*CS". Parse returns null for a line that is not a sentence or whose checksum
    /// does not match; a sentence type not handled here gives an UnknownMessage.
    /// </summary>
    public abstract class NmeaMessage
    {
        public string MessageType { get; private set; }
        public string[] MessageParts { get; private set; }

        public static NmeaMessage Parse(string line)
        {
            if (line == null) return null;
            line = line.Trim();
            if (!line.StartsWith("$") && !line.StartsWith("!")) return null;
            int star = line.LastIndexOf('*');
            string body = star > 0 ? line.Substring(1, star - 1) : line.Substring(1);
            if (star > 0)
            {
                int sum = 0;
                foreach (char c in body) sum ^= c;
                int expected;
                if (!int.TryParse(line.Substring(star + 1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out expected) || expected != sum)
                    return null;
            }
            string[] parts = body.Split(',');
            string type = parts[0];
            string[] fields = new string[parts.Length - 1];
            Array.Copy(parts, 1, fields, 0, fields.Length);
            string kind = type.Length > 3 ? type.Substring(type.Length - 3) : type;
            NmeaMessage message;
            switch (kind)
            {
                case "RMC": message = new Rmc(); break;
                case "GGA": message = new Gga(); break;
                case "GLL": message = new Gll(); break;
                case "GSA": message = new Gsa(); break;
                case "GSV": message = new Gsv(); break;
                default: message = new UnknownMessage(); break;
            }
            message.MessageType = type;
            message.MessageParts = fields;
            message.OnLoadMessage(fields);
            return message;
        }

        protected virtual void OnLoadMessage(string[] fields) { }

        protected static string Field(string[] fields, int index)
        {
            return index < fields.Length ? fields[index] : "";
        }

        protected static double Number(string[] fields, int index)
        {
            double value;
            return double.TryParse(Field(fields, index), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : double.NaN;
        }

        /// <summary>
        /// ddmm.mmmm (or dddmm.mmmm) with its hemisphere letter, as signed decimal degrees; NaN when empty.
        /// </summary>
        protected static double Degrees(string[] fields, int index)
        {
            double raw = Number(fields, index);
            if (double.IsNaN(raw)) return double.NaN;
            int degrees = (int)(raw / 100);
            double value = degrees + (raw - degrees * 100) / 60;
            string hemisphere = Field(fields, index + 1);
            return hemisphere == "S" || hemisphere == "W" ? -value : value;
        }
    }

    public class UnknownMessage : NmeaMessage { }

    /// <summary>Recommended minimum data: position, speed over ground in knots and course.</summary>
    public class Rmc : NmeaMessage
    {
        public bool Active { get; private set; }
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public double Speed { get; private set; }
        public double Course { get; private set; }

        protected override void OnLoadMessage(string[] fields)
        {
            Active = Field(fields, 1) == "A";
            Latitude = Degrees(fields, 2);
            Longitude = Degrees(fields, 4);
            Speed = Number(fields, 6);
            Course = Number(fields, 7);
        }
    }

    /// <summary>Fix data: position, fix quality, satellites and altitude above sea level.</summary>
    public class Gga : NmeaMessage
    {
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }
        public int Quality { get; private set; }
        public int NumberOfSatellites { get; private set; }
        public double Altitude { get; private set; }

        protected override void OnLoadMessage(string[] fields)
        {
            Latitude = Degrees(fields, 1);
            Longitude = Degrees(fields, 3);
            int n;
            Quality = int.TryParse(Field(fields, 5), out n) ? n : 0;
            NumberOfSatellites = int.TryParse(Field(fields, 6), out n) ? n : 0;
            Altitude = Number(fields, 8);
        }
    }

    /// <summary>Geographic position.</summary>
    public class Gll : NmeaMessage
    {
        public double Latitude { get; private set; }
        public double Longitude { get; private set; }

        protected override void OnLoadMessage(string[] fields)
        {
            Latitude = Degrees(fields, 0);
            Longitude = Degrees(fields, 2);
        }
    }

    /// <summary>Satellites in use and dilution of precision; its fields are kept in MessageParts.</summary>
    public class Gsa : NmeaMessage { }

    /// <summary>Satellites in view; its fields are kept in MessageParts.</summary>
    public class Gsv : NmeaMessage { }
}
