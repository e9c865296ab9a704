/*
 * Builds configuration request packets for a device protocol called UDF, decodes the matching
 * responses, and decodes VIC90 and performance check codes. The encoders write a 7-byte header:
 * version, two-byte total length, message type, family, FCV, and a checksum of those six bytes.
 * After it come the Config ID and payload, then a CRC of the bytes after the header (two bytes for
 * versions 1 and 2, four bytes for version 3). The UDF decoders pass the bytes to
 * TherapyDataParsing.ParseUDFDeviceLog and accept only a UDFDownload with exactly one config
 * payload that passes TherapyDataValidation. The code decoders turn a decimal or hex string into
 * structured data through VIC90Parser or PerformanceCheckCodeParser and report a status, logging
 * failures through Log.LogError.
 */
namespace Zentevik.Obtedex.TherapyParsing.Main
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using Encore.Logger;
    using Encore.Utilities;
    using Zentevik.Obtedex.TherapyDataContainers;
    using Zentevik.Obtedex.TherapyDataContainers.DataParsing.Common;
    using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF;
    using Zentevik.Obtedex.TherapyDataContainers.DataParsing.UDF.UDFv1;
    using Zentevik.Obtedex.TherapyDataContainers.PerformanceCheck;
    using Zentevik.Obtedex.TherapyParsing.ComplianceVIC;
    using Zentevik.Obtedex.TherapyParsing.PerformanceCheck;

    /// <summary>
    /// Has no instance state; each member is static, so calls are independent and need no setup or
    /// order.
    /// </summary>
    public class DataEncodeDecode
    {
        /// <summary>
        /// Length of the UDF header, and so the index of the Config ID byte where the payload and
        /// its CRC range begin: 1 version + 2 length + 1 message type + 1 family + 1 FCV + 1 header
        /// checksum = 7.
        /// </summary>
        private const int HeaderOffset = 7;

        #region UDF Encoders/Decoders
        /// <summary>
        /// Direct method to create GetConfigRequest packet.
        /// </summary>
        /// <param name="udfMajorVersion">UDF version to indicate the size of the packet</param>
        /// <param name="family">Device family</param>
        /// <param name="fcv">Device firmware control version</param>
        /// <param name="configParam">Cofig ID of payload to be sent to get request</param>
        /// <param name="packetData">Out parameter - The resulting encoding bytes are returned in this param</param>
        /// <returns>retVal - Returns true/false based on whether the encoding is successful</returns>
        public static bool EncodeGetConfigRequest(byte udfMajorVersion, byte family, byte fcv, byte configParam, out List<byte> packetData)
        {
            bool retVal = false;
            // Assigned before the try so the out parameter exists on every return path; when the
            // method returns false the list can be empty or hold a partly built packet and should
            // not be sent.
            packetData = new List<byte>();

            try
            {
                // One converter instance turns both the length field and the CRC into their
                // multi-byte forms, so both fields go through the same conversion.
                ByteManipulator byteManipulator = new ByteManipulator(true);

                // UDF version
                if ((1 <= udfMajorVersion) && (udfMajorVersion <= 3))
                {
                    // A version outside 1 to 3 skips this block entirely, so the method returns
                    // false with an empty list and logs nothing.
                    packetData.Add(udfMajorVersion);

                    // packet size  = header(7) + 1 byte payload + 2/4 bytes CRC;
                    uint packetSize = 10; // UDF v1, v2

                    // Chooses the total packet length from the CRC width: versions 1 and 2 give 7
                    // + 1 + 2 = 10, and version 3 gives 7 + 1 + 4 = 12.
                    switch (udfMajorVersion)
                    {
                        case 1:
                        case 2:
                            packetSize = 10;
                            break;
                        case 3:
                            packetSize = 12;
                            break;
                        default:
                            Log.LogError("Exception while encoding GetConfigRequest UDF packet: UDF version unknown", new Exception(), typeof(DataEncodeDecode));
                            return false;
                    }

                    // The length field counts the whole packet, header and CRC included, not only
                    // the payload.
                    byte[] packetSizeBytes = byteManipulator.UintToTwoByte(packetSize);
                    packetData.AddRange(packetSizeBytes);

                    // Message type
                    const int messageType = 3;
                    // This encoder writes message type 3, while both SetConfigRequest encoders
                    // write 5.
                    packetData.Add(messageType);

                    // Family
                    packetData.Add(family);

                    // FCV
                    packetData.Add(fcv);

                    // Header Checksum
                    byte headerChecksum = Checksum.Sum(packetData);
                    // The sum is taken here, while the list holds only the six header bytes;
                    // adding the Config ID first would pull it into the header checksum.
                    packetData.Add(headerChecksum);

                    // Config ID
                    packetData.Add(configParam);

                    // The CRC covers only the Config ID byte, the whole payload of a get request,
                    // which is the same range as offset HeaderOffset with count 1 in the set
                    // encoders.
                    switch (udfMajorVersion)
                    {
                        case 1:
                        case 2:
                            ushort payloadCRC = Checksum.CRC16(new List<byte> { configParam });
                            byte[] payloadCRCBytes = byteManipulator.UintToTwoByte(payloadCRC);
                            packetData.AddRange(payloadCRCBytes);
                            break;
                        case 3:
                            uint payloadCRC32 = Crc32.ComputeCRC(new List<byte> { configParam });
                            byte[] payloadCRCBytes32 = byteManipulator.UintToFourByte(payloadCRC32);
                            packetData.AddRange(payloadCRCBytes32);
                            break;
                    }
                    // Success is reported only after the CRC is added, so a true result means a
                    // complete 10- or 12-byte packet.
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogError("Exception while encoding GetConfigRequest UDF packet", ex, typeof(DataEncodeDecode));
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Direct method to parse GetConfigResponse packet.
        /// </summary>
        /// <param name="packetData">packet data as a byte array</param>
        /// <param name="payload">Out parameter - when successful the parsed config payload using UDFConfigPayload</param>
        /// <returns>retVal - Returns true/false based on whether the decoding is successful</returns>
        public static bool DecodeGetConfigResponse(byte[] packetData, out UDFConfigPayload payload)
        {
            bool retVal = false;
            // Stays null on every failure path, so a false result is always paired with a null
            // payload.
            payload = null;
            try
            {
                // The parser takes a list of packets, so the single response is wrapped in a
                // one-element list.
                var parseResult = TherapyDataParsing.ParseUDFDeviceLog(new List<byte[]> { packetData });
                // Any parse result that is not a UDFDownload becomes null here and leads to a
                // false return.
                UDFDownload download = parseResult as UDFDownload;

                if (download != null)
                {
                    if (download.ConfigPayloads != null)
                    {
                        // Exactly one config payload is accepted; an empty list or a packet with
                        // several payloads fails.
                        if (download.ConfigPayloads.Count == 1)
                        {
                            // Validation runs on the whole download only after the shape checks
                            // pass; an invalid result returns false even though a payload was
                            // parsed.
                            var validation = TherapyDataValidation.ValidateIDeviceDataFormat(download);

                            if (validation.IsValid == true)
                            {
                                // Returns the first and only payload as the base UDFConfigPayload
                                // type; callers cast it to the concrete type they expect.
                                payload = download.ConfigPayloads[0];
                                retVal = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError("Exception while decoding GetConfigResponse UDF packet", ex, typeof(DataEncodeDecode));
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Direct method to create SetConfigRequest packet.
        /// </summary>
        /// <param name="udfMajorVersion">UDF version to indicate the size of the packet</param>
        /// <param name="family">Device family</param>
        /// <param name="fcv">Device firmware control version</param>
        /// <param name="payload">Payload of type UDFConfigPayload to be sent to the device along with set request</param>
        /// <param name="packetData">Out parameter - The resulting encoding bytes are returned in this param</param>
        /// <returns>retVal - Returns true/false based on whether the encoding is successful</returns>
        public static bool EncodeSetConfigRequest(byte udfMajorVersion, byte family, byte fcv, UDFConfigPayload payload, out List<byte> packetData)
        {
            bool retVal = false;
            packetData = new List<byte>();

            try
            {
                ByteManipulator byteManipulator = new ByteManipulator(true);

                // UDF version
                if ((1 <= udfMajorVersion) && (udfMajorVersion <= 3))
                {
                    // Only this concrete payload type is encoded; a null payload or any other type
                    // skips the block and returns false with an empty list.
                    UDFv1ModemFCV0SetConfigRequestID1 modemFCV0SetReq = payload as UDFv1ModemFCV0SetConfigRequestID1;
                    if (modemFCV0SetReq != null)
                    {
                        // Header is 1(UDF version) + 2(pkt length) + 1(message ID) + 1(Family ID) + 1(FCV) + 1(Header Checksum)
                        // 7 + 1(Config ID) + config payload + 2(Payload CRC16, v1/v2) or 4(Payload CRC32, v3)
                        int packetSize = HeaderOffset;

                        //Payload size depends on the three strings passed here
                        //+1 is for Config ID included in payload
                        int payloadSize = 0;        

                        // Counts the Config ID byte. Each string then adds its ASCII length plus
                        // one terminating zero. Example: APN "ab", user "u", password "" gives 1 +
                        // 3 + 2 + 1 = 7 payload bytes, and the v1/v2 packet is 7 + 7 + 2 = 16 bytes.
                        payloadSize++;
                        // All three strings are read and measured before any byte is written, so a
                        // null string throws here, the catch logs it, and the caller gets false
                        // with an empty list.
                        string apnName = modemFCV0SetReq.AccessPointName;
                        payloadSize = payloadSize + apnName.Length + 1;
                        string username = modemFCV0SetReq.Username;
                        payloadSize = payloadSize + username.Length + 1;
                        string password = modemFCV0SetReq.Password;
                        payloadSize = payloadSize + password.Length + 1;
                        //Add the Payload size to Packet size
                        packetSize = packetSize + payloadSize;

                        // Payload CRC
                        switch (udfMajorVersion)
                        {
                            case 1:
                            case 2:
                                // Adds the CRC width to the total so that the length field,
                                // written next, already counts the trailing CRC bytes.
                                packetSize = packetSize + 2;
                                break;
                            case 3:
                                packetSize = packetSize + 4;
                                break;
                        }

                        // Writing starts only once the full length is known, because the length
                        // field comes second in the packet.
                        packetData.Add(udfMajorVersion);

                        // The int length is cast to uint for the two-byte conversion.
                        byte[] packetSizeBytes = byteManipulator.UintToTwoByte((uint)packetSize);
                        packetData.AddRange(packetSizeBytes);

                        // Message type
                        const byte messageType = 5;
                        packetData.Add(messageType);

                        // Family
                        packetData.Add(family);

                        // FCV
                        packetData.Add(fcv);

                        // Header Checksum
                        byte headerChecksum = Checksum.Sum(packetData);
                        // Computed over the six header bytes before the Config ID is appended, as
                        // in the get request encoder.
                        packetData.Add(headerChecksum);

                        // Config ID
                        packetData.Add(UDFv1ModemFCV0ConfigID1.ConfigID);

                        // AccessPointName
                        packetData.AddRange(Encoding.ASCII.GetBytes(apnName));

                        // Zero byte to indicate null termination of ApnName.
                        packetData.Add(0);

                        // Username
                        packetData.AddRange(Encoding.ASCII.GetBytes(username));

                        // Zero byte to indicate null termination of Username.
                        packetData.Add(0);

                        // Password
                        packetData.AddRange(Encoding.ASCII.GetBytes(password));

                        // Zero byte to indicate null termination of Password                      
                        packetData.Add(0);

                        // Payload CRC
                        // The CRC range starts at HeaderOffset and spans payloadSize bytes, so it
                        // covers the Config ID, all three strings and their zero terminators.
                        switch (udfMajorVersion)
                        {
                            case 1:
                            case 2:
                                // Reads payloadSize bytes starting at HeaderOffset from the list
                                // built so far; because payloadSize counts one byte per character
                                // plus terminators, this range ends at the last terminator only if
                                // each character became one ASCII byte.
                                ushort payloadCRC = Checksum.CRC16(packetData, HeaderOffset, payloadSize);
                                byte[] payloadCRCBytes = byteManipulator.UintToTwoByte(payloadCRC);
                                packetData.AddRange(payloadCRCBytes);
                                break;
                            case 3:
                                uint payloadCRC32 = Crc32.ComputeCRC(packetData, HeaderOffset, payloadSize);
                                byte[] payloadCRCBytes32 = byteManipulator.UintToFourByte(payloadCRC32);
                                packetData.AddRange(payloadCRCBytes32);
                                break;
                        }

                        // Reached only for a supported version and the expected payload type,
                        // after the CRC is appended.
                        retVal = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError("Exception while encoding SetConfigRequest UDF packet", ex, typeof(DataEncodeDecode));
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Builds a SetConfigRequest from a Config ID and an already encoded payload, using the
        /// same header, length rule and CRC layout as the typed overload. Example: a 3-byte payload
        /// with version 3 gives payloadSize 4 and a length field of 7 + 4 + 4 = 15. Returns false
        /// with an empty list for a version outside 1 to 3, and false through the catch if payload
        /// is null.
        /// </summary>
        public static bool EncodeSetConfigRequest(byte udfMajorVersion, byte family, byte fcv, byte configId, List<byte> payload, out List<byte> packetData)
        {
            bool retVal = false;
            packetData = new List<byte>();
            try
            {
                ByteManipulator byteManipulator = new ByteManipulator(true);
                if ((1 <= udfMajorVersion) && (udfMajorVersion <= 3))
                {
                    int packetSize = HeaderOffset;

                    // A null payload throws here, before anything is written, so packetData stays
                    // empty.
                    int payloadSize = payload.Count;
                    //for calculating payload CRC, considering config ID as payload for set config request
                    payloadSize++;

                    // An empty payload list still gives payloadSize 1, so the packet carries the
                    // Config ID and a CRC over that single byte.
                    packetSize = packetSize + payloadSize;

                    //Additional bytes for payload CRC
                    switch (udfMajorVersion)
                    {
                        case 1:
                        case 2:
                            packetSize = packetSize + 2;
                            break;
                        case 3:
                            packetSize = packetSize + 4;
                            break;
                    }
                    // The size and CRC width are fixed before writing because the length field
                    // precedes all payload bytes.
                    packetData.Add(udfMajorVersion);

                    byte[] packetSizeBytes = byteManipulator.UintToTwoByte((uint)packetSize);
                    packetData.AddRange(packetSizeBytes);

                    const byte messageType = 5;
                    packetData.Add(messageType);

                    // Family
                    packetData.Add(family);

                    // FCV
                    packetData.Add(fcv);

                    // Header Checksum
                    byte headerChecksum = Checksum.Sum(packetData);
                    packetData.Add(headerChecksum);

                    // Config ID
                    packetData.Add(configId);
                    // The caller's bytes are copied unchanged right after the Config ID; no
                    // terminators or padding are added.
                    packetData.AddRange(payload);

                    // Payload CRC
                    switch (udfMajorVersion)
                    {
                        case 1:
                        case 2:
                            // The CRC range begins at the Config ID and ends at the last payload
                            // byte, matching the payloadSize counted above.
                            ushort payloadCRC = Checksum.CRC16(packetData, HeaderOffset, payloadSize);
                            byte[] payloadCRCBytes = byteManipulator.UintToTwoByte(payloadCRC);
                            packetData.AddRange(payloadCRCBytes);
                            break;
                        case 3:
                            uint payloadCRC32 = Crc32.ComputeCRC(packetData, HeaderOffset, payloadSize);
                            byte[] payloadCRCBytes32 = byteManipulator.UintToFourByte(payloadCRC32);
                            packetData.AddRange(payloadCRCBytes32);
                            break;
                    }
                    retVal = true;
                }
            }
            catch (Exception ex)
            {
                Log.LogError("Exception while encoding SetConfigRequest UDF packet", ex, typeof(DataEncodeDecode));
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Direct method to parse SetConfigResponse packet.
        /// </summary>
        /// <param name="packetData">Packet data as byte array</param>
        /// <param name="configStatus">Out parameter - Status of type ConfigStatusType</param>
        /// <returns>retVal - Returns true/false based on whether the decoding is successful</returns>
        public static bool DecodeSetConfigResponse(byte[] packetData, out ConfigStatusType configStatus)
        {
            // Starts as UnknownError and changes only on full success, so a false result always
            // reports UnknownError.
            configStatus = ConfigStatusType.UnknownError;
            bool retVal = false;

            try
            {
                // Uses the same parse, shape and validation path as DecodeGetConfigResponse.
                var parseResult = TherapyDataParsing.ParseUDFDeviceLog(new List<byte[]> { packetData });
                UDFDownload download = parseResult as UDFDownload;

                if (download != null)
                {
                    if (download.ConfigPayloads != null)
                    {
                        if (download.ConfigPayloads.Count == 1)
                        {
                            var validation = TherapyDataValidation.ValidateIDeviceDataFormat(download);

                            if (validation.IsValid == true)
                            {
                                // The single payload must also be a UDFSetConfigResponse; any
                                // other config payload type yields false even after validation
                                // passes.
                                UDFSetConfigResponse setConfigResponse = download.ConfigPayloads[0] as UDFSetConfigResponse;
                                if (setConfigResponse != null)
                                {
                                    configStatus = setConfigResponse.ConfigStatus;
                                    retVal = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.LogError("Exception while decoding SetConfigResponse UDF packet", ex, typeof(DataEncodeDecode));
                retVal = false;
            }
            return retVal;
        }
        #endregion

        #region Vic Compliance Data Encoders/Decoders

        /// <summary>
        /// Direct method to parse VIC90 code.
        /// </summary>
        /// <param name="vic90code">VIC90 code as string</param>
        /// <param name="parsedVIC90">Out parameter, Parsed VIC object of type ComplianceVIC90RawData, when successful</param>
        /// <returns>Returns VIC90ParsingStatus</returns>
        public static VIC90ParsingStatus DecodeVIC90Code(string vic90code, out ComplianceVIC90RawData parsedVIC90)
        {
            // UnknownError stays only if no branch assigns a status; each branch below sets one of
            // the parsing statuses instead.
            VIC90ParsingStatus retVal = VIC90ParsingStatus.UnknownError;
            parsedVIC90 = null;

            try
            {
                ulong vic90IndexAs64Bit = 0L;

                // Standard ulong parsing accepts only a non-negative decimal number within the
                // 64-bit range, allowing surrounding whitespace; a null string, hex digits, a sign
                // or an out-of-range value fail without throwing.
                if (ulong.TryParse(vic90code, out vic90IndexAs64Bit) == true)
                {
                    VIC90Parser parser = new VIC90Parser(vic90IndexAs64Bit);
                    // The parser fills the out parameter; its status is kept unless validation
                    // below downgrades it.
                    retVal = parser.Parse(out parsedVIC90);

                    // if VIC90 is parsed correctly, validate the parsed VIC90 data
                    if (retVal == VIC90ParsingStatus.ParsingReturnSuccess)
                    {
                        // Validation runs only after a successful parse and returns a list of
                        // failures, empty when the data is acceptable.
                        var validation = TherapyDataValidation.ValidateRawComplianceVIC90(parsedVIC90);

                        // Any validation failure turns the result into ParsingReturnFailure, but
                        // parsedVIC90 keeps the parsed object, so callers must check the status
                        // before using it.
                        if (validation.Count > 0)
                        {
                            retVal = VIC90ParsingStatus.ParsingReturnFailure;

                            // Log the error if Data validation fails.
                            foreach (var result in validation)
                            {
                                // One log entry per validation failure, each carrying the numeric
                                // code plus the failure key and message.
                                Log.LogError("Invalid VIC 90 Code " + vic90IndexAs64Bit + " The device team should be notified. " +
                                    "The validation failure key is : " + result.Key + " The validation failure message is : " + result.Message, typeof(DataEncodeDecode));
                            }
                        }
                    }
                }
                else
                {
                    // A string that is not a valid unsigned number gets ParsingReturnFailure with
                    // a null output and no log entry.
                    retVal = VIC90ParsingStatus.ParsingReturnFailure;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported as ParsingReturnUnknownError, which differs from the
                // UnknownError starting value.
                retVal = VIC90ParsingStatus.ParsingReturnUnknownError;
                Log.LogError("An exception encountered while decoding VIC 90. VIC 90 code was  :" + vic90code, ex, typeof(DataEncodeDecode));
            }

            return retVal;
        }
        #endregion

        #region Performance Check Encoders/Decoders
        /// <summary>
        /// Decodes Performance Check using PerformanceCheckCodeV1
        /// </summary>
        /// <param name="performanceCheckCode"></param>
        /// <returns>PerformanceCheckCodeParseResult</returns>
        public static PerformanceCheckCodeParseResult DecodePerformanceCheckCode(string performanceCheckCode)
        {
            // Default result returned on the length and exception paths; on the main path it is
            // replaced by the parser's own result object.
            PerformanceCheckCodeParseResult PerformanceCheckCodeV1ParseResult = new PerformanceCheckCodeParseResult();
            PerformanceCheckCodeV1ParseResult.ParsedCode = null;
            PerformanceCheckCodeV1ParseResult.Status = PerformanceCheckParsingStatus.Unknown;

            try
            {
                // Requires exactly 16 characters, which is 8 bytes when read as hex. A null string
                // throws here and lands in the catch as UnknownError.
                if (performanceCheckCode.Length == 16)
                {
                    // A non-hex character makes the conversion throw, which the catch reports as
                    // UnknownError.
                    List<byte> performanceCheckCodeVBytes = ConvertHexStringToByteArray(performanceCheckCode);
                    PerformanceCheckCodeV1ParseResult = PerformanceCheckCodeParser.ParsePerformanceCheckCodeBlock(performanceCheckCodeVBytes, PerformanceCheckVersion.V1);
                    if (PerformanceCheckCodeV1ParseResult.Status != PerformanceCheckParsingStatus.Success)
                    {
                        Log.LogError(string.Format("An error encountered while decoding Performance Check Code. Obfuscated PerformanceCheck code was : {0}, ErrorCode : {1} ",
                                     performanceCheckCode,
                                    PerformanceCheckCodeV1ParseResult.Status), typeof(DataEncodeDecode));
                    }
                    // The parser's result is returned whatever its status; a non-success status is
                    // only logged, not changed.
                    return PerformanceCheckCodeV1ParseResult;
                }

                Log.LogError("An exception encountered while decoding Performance Check Code. PerformanceCheck code was  :" + performanceCheckCode, typeof(DataEncodeDecode));
                // Any other length gets InvalidParameter with ParsedCode still null.
                PerformanceCheckCodeV1ParseResult.Status = PerformanceCheckParsingStatus.InvalidParameter;
                return PerformanceCheckCodeV1ParseResult;
            }
            catch (Exception ex)
            {
                // Exceptions from the length check, the hex conversion or the parser all end here
                // as UnknownError.
                Log.LogError("An exception encountered while decoding Performance Check Code. PerformanceCheck code was  :" + performanceCheckCode, ex, typeof(DataEncodeDecode));
                PerformanceCheckCodeV1ParseResult.Status = PerformanceCheckParsingStatus.UnknownError;
                return PerformanceCheckCodeV1ParseResult;
            }
        }

        /// <summary>
        /// Decodes obfuscated Performance Check using PerformanceCheckCodeV1
        /// </summary>
        /// <param name="obfuscatedPerformanceCheckCode"></param>
        /// <returns></returns>
        public static PerformanceCheckCodeParseResult DecodeObfuscatedPerformanceCheckCode(string obfuscatedPerformanceCheckCode, PerformanceCheckVersion version = PerformanceCheckVersion.V1)
        {
            // Same default pattern as the plain decoder: Unknown status and null ParsedCode until
            // replaced.
            PerformanceCheckCodeParseResult userPerformanceCodeParseResult = new PerformanceCheckCodeParseResult();
            userPerformanceCodeParseResult.ParsedCode = null; userPerformanceCodeParseResult.Status = PerformanceCheckParsingStatus.Unknown;

            try
            {
                // Requires exactly 19 characters; any other length returns InvalidParameter, and a
                // null string throws into the catch.
                if (obfuscatedPerformanceCheckCode.Length == 19)
                {
                    List<byte> performanceCheckCodeVBytes = null;

                    performanceCheckCodeVBytes = PerformanceCheckCodeParser.DeobfuscatePerformanceCheckCode(obfuscatedPerformanceCheckCode);
                    userPerformanceCodeParseResult = PerformanceCheckCodeParser.ParsePerformanceCheckCodeBlock(performanceCheckCodeVBytes, version);

                    if (userPerformanceCodeParseResult.Status != PerformanceCheckParsingStatus.Success)
                    {
                        Log.LogError(string.Format("An error encountered while decoding Performance Check Code. Obfuscated PerformanceCheck code was : {0}, ErrorCode : {1} ",
                            obfuscatedPerformanceCheckCode,
                            userPerformanceCodeParseResult.Status), typeof(DataEncodeDecode));
                    }
                    // As with the plain decoder, a failed parse is logged and returned unchanged.
                    return userPerformanceCodeParseResult;
                }

                Log.LogError("An exception encountered while decoding Performance Check Code. Obfuscated PerformanceCheck code was  :" + obfuscatedPerformanceCheckCode, typeof(DataEncodeDecode));
                // The length failure is logged before the status is set, so the log entry precedes
                // the InvalidParameter result.
                userPerformanceCodeParseResult.Status = PerformanceCheckParsingStatus.InvalidParameter;
                
                return userPerformanceCodeParseResult;
            }
            catch (Exception ex)
            {
                // In the catch the returned object is whichever result was held at the time of the
                // exception, with its status overwritten to UnknownError.
                Log.LogError("An exception encountered while decoding Performance Check Code. Obfuscated PerformanceCheck code was  :" + obfuscatedPerformanceCheckCode, ex, typeof(DataEncodeDecode));
                userPerformanceCodeParseResult.Status = PerformanceCheckParsingStatus.UnknownError;
                return userPerformanceCodeParseResult;
            }
        }

        /// <summary>
        /// Decodes raw Performance Check using PerformanceCheckCodeRaw
        /// </summary>
        /// <param name="performanceCheckCode"></param>
        /// <returns>PerformanceCheckCodeRawParseResult</returns>
        public static PerformanceCheckCodeRawParseResult DecodePerformanceCheckCodeRaw(string performanceCheckCode)
        {
            // Raw results default to Unknown status with null ParsedCode, like the structured
            // results.
            PerformanceCheckCodeRawParseResult performanceCheckCodeRawParseResult = new PerformanceCheckCodeRawParseResult();
            performanceCheckCodeRawParseResult.ParsedCode = null;
            performanceCheckCodeRawParseResult.Status = PerformanceCheckParsingStatus.Unknown;

            try
            {
                // Same 16-character hex rule as DecodePerformanceCheckCode.
                if (performanceCheckCode.Length == 16)
                {
                    List<byte> performanceCheckCodeVBytes = ConvertHexStringToByteArray(performanceCheckCode);

                    // The checksum is verified on the 8 converted bytes before any parsing, so a
                    // bad checksum never produces a ParsedCode.
                    if (PerformanceCheckHelpers.IsValidChecksum(performanceCheckCodeVBytes))
                    {
                        // Success is set here directly, without a status from the raw parser; the
                        // parser is trusted to produce the raw code once the checksum matches.
                        performanceCheckCodeRawParseResult.ParsedCode = PerformanceCheckCodeParser.ParsePerformanceCheckCodeRaw(performanceCheckCodeVBytes, null);
                        performanceCheckCodeRawParseResult.Status = PerformanceCheckParsingStatus.Success;
                        return performanceCheckCodeRawParseResult;
                    }
                    else
                    {
                        Log.LogError("An error encountered while decoding Performance Check Code. PerformanceCheck code was  :" + performanceCheckCode, typeof(DataEncodeDecode));
                        // A checksum mismatch gets InvalidChecksum with ParsedCode left null.
                        performanceCheckCodeRawParseResult.Status = PerformanceCheckParsingStatus.InvalidChecksum;
                        return performanceCheckCodeRawParseResult;
                    }
                }

                // Wrong length gets InvalidParameter with ParsedCode null.
                Log.LogError("An error encountered while decoding Performance Check Code. PerformanceCheck code was  :" + performanceCheckCode, typeof(DataEncodeDecode));
                performanceCheckCodeRawParseResult.Status = PerformanceCheckParsingStatus.InvalidParameter;
                return performanceCheckCodeRawParseResult;
            }
            catch (Exception ex)
            {
                Log.LogError("An exception encountered while decoding Performance Check Code. PerformanceCheck code was  :" + performanceCheckCode, ex, typeof(DataEncodeDecode));
                performanceCheckCodeRawParseResult.Status = PerformanceCheckParsingStatus.UnknownError;
                return performanceCheckCodeRawParseResult;
            }

        }

        /// <summary>
        /// Decodes obfuscated Performance Check using PerformanceCheckCodeRaw
        /// </summary>
        /// <param name="obfuscatedPerformanceCheckCode"></param>
        /// <returns>PerformanceCheckCodeRawParseResult</returns>
        public static PerformanceCheckCodeRawParseResult DecodeObfuscatedPerformanceCheckCodeRaw(string obfuscatedPerformanceCheckCode, PerformanceCheckVersion version = PerformanceCheckVersion.V1)
        {
            PerformanceCheckCodeRawParseResult obfuscatedPerformanceCheckCodeV1RawParseResult = new PerformanceCheckCodeRawParseResult();
            obfuscatedPerformanceCheckCodeV1RawParseResult.ParsedCode = null;
            obfuscatedPerformanceCheckCodeV1RawParseResult.Status = PerformanceCheckParsingStatus.Unknown;

            try
            {
                if (obfuscatedPerformanceCheckCode.Length == 19)
                {
                    // Unlike the plain raw decoder, the parsed raw code is stored before the
                    // checksum test, because the checksum is read from its RawCode bytes.
                    obfuscatedPerformanceCheckCodeV1RawParseResult.ParsedCode = PerformanceCheckCodeParser.ParseObfuscatedPerformanceCheckCodeToRaw(obfuscatedPerformanceCheckCode);

                    // If the parser returns null, reading RawCode throws and the catch reports
                    // UnknownError.
                    if (PerformanceCheckHelpers.IsValidChecksum(obfuscatedPerformanceCheckCodeV1RawParseResult.ParsedCode.RawCode))
                    {
                        obfuscatedPerformanceCheckCodeV1RawParseResult.Status = PerformanceCheckParsingStatus.Success;
                        return obfuscatedPerformanceCheckCodeV1RawParseResult;
                    }
                    else
                    {
                        Log.LogError("An error encountered while decoding Performance Check Code. PerformanceCheck code was  :" + obfuscatedPerformanceCheckCode, typeof(DataEncodeDecode));
                        // The unchecked parse output is cleared so that an InvalidChecksum result
                        // never carries data.
                        obfuscatedPerformanceCheckCodeV1RawParseResult.ParsedCode = null;
                        obfuscatedPerformanceCheckCodeV1RawParseResult.Status = PerformanceCheckParsingStatus.InvalidChecksum;
                        return obfuscatedPerformanceCheckCodeV1RawParseResult;
                    }
                }

                // Wrong length gets InvalidParameter with ParsedCode null.
                Log.LogError("An error encountered while decoding Performance Check Code. PerformanceCheck code was  :" + obfuscatedPerformanceCheckCode, typeof(DataEncodeDecode));
                obfuscatedPerformanceCheckCodeV1RawParseResult.Status = PerformanceCheckParsingStatus.InvalidParameter;
                return obfuscatedPerformanceCheckCodeV1RawParseResult;
            }
            catch (Exception ex)
            {
                Log.LogError("An exception encountered while decoding Performance Check Code. PerformanceCheck code was  :" + obfuscatedPerformanceCheckCode, ex, typeof(DataEncodeDecode));
                obfuscatedPerformanceCheckCodeV1RawParseResult.Status = PerformanceCheckParsingStatus.UnknownError;
                return obfuscatedPerformanceCheckCodeV1RawParseResult;
            }
        }

        /// <summary> 
        /// Determines the version of Performance Check code from a list of obfuscated Performance Check codes. 
        /// </summary> 
        /// <param name="obfuscatedCodes">List of codes</param> 
        /// <returns>code version</returns> 
        public static PerformanceCheckVersion GetPerformanceCheckVersion(List<string> obfuscatedCodes)
        {
            // Passes straight to PerformanceCheckCodeParser with no catch here, so any exception
            // reaches the caller.
            return PerformanceCheckCodeParser.GetPerformanceCheckVersion(obfuscatedCodes);
        }

        /// <summary> 
        /// Determines the version of Performance Check code from a list of raw Performance Check codes. 
        /// </summary> 
        /// <param name="rawCodes">List of codes</param> 
        /// <returns>code version</returns> 
        public static PerformanceCheckVersion GetPerformanceCheckVersion(List<PerformanceCheckCodeRaw> rawCodes)
        {
            // Same delegation for already-decoded raw codes; it also has no catch.
            return PerformanceCheckCodeParser.GetPerformanceCheckVersion(rawCodes);
        }

        /// <summary>
        /// Helper method convert hex-string code to byte array
        /// </summary>
        /// <param name="performanceCheckCode">hex-string code</param>
        /// <returns>A byte array of deobfuscated code</returns>
        private static List<byte> ConvertHexStringToByteArray(string performanceCheckCode)
        {
            List<byte> retVal = null;

            // Reads the whole string as one base-16 number; a string longer than 16 digits would
            // overflow, which is why the callers check the length first.
            ulong performanceCheckCodeAsNumber = Convert.ToUInt64(performanceCheckCode, 16);
            // BitConverter writes the bytes in the host's byte order, which is least significant
            // byte first on little-endian machines.
            byte[] performanceCheckCodeVBytes = BitConverter.GetBytes(performanceCheckCodeAsNumber);
            retVal = performanceCheckCodeVBytes.ToList<byte>();
            // Reversing gives most-significant-first order on a little-endian host. Example:
            // "0102030405060708" becomes the bytes 01, 02, 03, 04, 05, 06, 07, 08 in that order,
            // matching the order of the hex digits.
            retVal.Reverse();

            return retVal;
        }
        #endregion
    }
}
