using System.Linq;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyParsing.Common.Decoders
{
    public static class TherapyDeviceDataFactory
    {
        /// <summary>
        /// Moves each waveform whose start lies within a session into that session; the others stay
        /// in ptd.Waveforms.
        /// </summary>
        public static void IntegrateWaveformDataIntoPTDSessions(PatientTherapyDeviceData ptd)
        {
            ptd.Waveforms.RemoveAll(waveform =>
            {
                TherapySession session = ptd.Sessions.FirstOrDefault(s => s.StartTime <= waveform.StartTime && waveform.StartTime < s.StartTime + s.Duration);
                if (session != null)
                {
                    session.Waveforms.Add(waveform);
                }
                return session != null;
            });
        }
    }
}
