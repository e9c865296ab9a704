// The library's example: reads a therapy data file (SmartCard, UDF or Xml), converts it into a
// therapy record and prints each session's start, length and number of waveforms.
using System;
using System.IO;
using Zentevik.Obtedex.TherapyDataContainers.PTD;
using Zentevik.Obtedex.TherapyParsing.Main;

StoredTherapyDataTypes type;
if (args.Length != 2 || !Enum.TryParse(args[1], out type) || !Enum.IsDefined(type))
{
    Console.Error.WriteLine("usage: dotnet run --project example -- FILE SmartCard|UDF|Xml");
    return 1;
}

PatientTherapyDeviceData ptd = TherapyDataConversion.ConvertByteArrayToPTD(File.ReadAllBytes(args[0]), type);
TherapyDataConversion.IntegrateWaveformDataIntoPTDSessions(ptd);
foreach (TherapySession session in ptd.Sessions)
{
    Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss}Z  {1}  {2} waveform(s)", session.StartTime, session.Duration, session.Waveforms.Count);
}
return 0;
