/*
 * Holds a decoded smart card. The base keeps the sessions that every card has, and type zero adds
 * an optional CDB block with its FOSQ questionnaires.
 */
using System.Collections.Generic;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard
{
    public abstract class SmartCardBase : IDeviceDataFormat
    {
        protected SmartCardBase()
        {
            // The lists are created here behind private setters, so they are never null and are
            // filled in place.
            Sessions = new List<TherapySession>();
        }

        public List<TherapySession> Sessions { get; private set; }
    }

    public class SmartCardTypeZero : SmartCardBase
    {
        /// <summary>
        /// Null when the card has no CDB block.
        /// </summary>
        public CDB CDB { get; set; }
    }

    public class CDB
    {
        public CDB()
        {
            FOSQs = new List<PatientQuestionnaire>();
        }

        public List<PatientQuestionnaire> FOSQs { get; private set; }
    }
}
