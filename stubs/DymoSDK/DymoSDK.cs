// Stand-in for the DYMO Connect SDK (DymoSDK, DYMO.CrossPlatform.Common), which no registry here serves. The SDK
// lists the Dymo label printers installed in Windows and prints a label drawn from its XML; this machine has no
// Dymo software or printer, so GetPrinters lists none and PrintLabel prints nothing and answers false. The label
// XML is kept as loaded. Only the members that ImpressoraDymoController uses.
using System;
using System.Collections.Generic;
using DymoSDK.Interfaces;
using DYMO.CrossPlatform.Common.Interfaces;

namespace DymoSDK
{
    public static class App
    {
        public static bool Initialized { get; private set; }

        public static void Init()
        {
            Initialized = true;
        }
    }
}

namespace DymoSDK.Interfaces
{
    public interface IPrinter
    {
        string Name { get; }
        string DriverName { get; }
        bool IsConnected { get; }
    }

    public interface IDymoLabel
    {
        string LabelXml { get; }
        void LoadLabelFromXML(string xml);
        byte[] GetPreviewLabel();
    }
}

namespace DymoSDK.Implementations
{
    public class DymoPrinter
    {
        public static DymoPrinter Instance { get; } = new DymoPrinter();

        public IEnumerable<IPrinter> GetPrinters()
        {
            return new List<IPrinter>();
        }

        public bool PrintLabel(IDymoLabel label, string printerName, int copies, bool collate, bool mirror, int rollSelected, bool chainMarks, bool barcodeGraphsQuality)
        {
            return false;
        }
    }

    public class DymoLabel : IDymoLabel
    {
        public static DymoLabel Instance { get; } = new DymoLabel();

        public string LabelXml { get; private set; }

        public void LoadLabelFromXML(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml))
                throw new ArgumentException("Label XML is empty", nameof(xml));
            LabelXml = xml;
        }

        /// <summary>
        /// The preview is drawn by the Dymo renderer, which is not here: no image.
        /// </summary>
        public byte[] GetPreviewLabel()
        {
            return null;
        }
    }
}

namespace DYMO.CrossPlatform.Common.Interfaces
{
    public interface IDYMOLoggingProvider
    {
        void Error(Exception ex, string sourceFile, string callingMethod, int lineNumber);
        void Log(string info, string sourceFile, string callingMethod, int lineNumber);
        void Save(string info, string sourceFile, string callingMethod, int lineNumber);
        void Flush();
    }
}

namespace DYMO.CrossPlatform.Common
{
    public static class DYMOLog
    {
        private static readonly List<IDYMOLoggingProvider> listeners = new List<IDYMOLoggingProvider>();

        public static void AddListener(IDYMOLoggingProvider listener)
        {
            lock (listeners) listeners.Add(listener);
        }
    }
}
