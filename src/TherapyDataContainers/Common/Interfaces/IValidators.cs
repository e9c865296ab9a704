/*
 * Declares one validation contract per parsed form: the smart card, the UDF download, the
 * converted therapy record and the VIC90 compliance figures. Each contract returns Enterprise
 * Library ValidationResults for its object.
 */
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.Common;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.SmartCard;
using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF;
using Zentevik.Obtedex.TherapyDataContainers.PTD;

namespace Zentevik.Obtedex.TherapyDataContainers.Common.Interfaces
{
    public interface ISmartCardValidator
    {
        ValidationResults Validate(SmartCardBase smartCard);
    }

    public interface IUDFDownloadValidator
    {
        ValidationResults Validate(UDFDownload download);
    }

    public interface ITherapyDeviceDataValidator
    {
        ValidationResults Validate(PatientTherapyDeviceData ptd);
    }

    public interface IComplianceVIC90RawDataValidator
    {
        ValidationResults Validate(ComplianceVIC90RawData complianceVIC);
    }
}
