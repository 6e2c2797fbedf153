/*
 * Translates ISA100 transaction objects between the uDPI and uDTM data contract types, and maps a
 * data type name to an FdtDataType. Requests go from uDPI to uDTM, and responses go from uDTM to
 * uDPI. Each converter builds a new object of the target type and copies the matching properties
 * one by one. Only the ISA100 read and write variants are handled: a null argument, or a
 * transaction of any other kind, yields null rather than an exception. The type-name mapping is a
 * string extension method that never fails; a name it does not know falls back to the signed
 * integer type.
 */
using System;
using System.Linq;
using uDPI.DataTypes.Communication.ISA100;
using uDTM.DataTypes;

namespace SDWL1DeviceDTM.BO.DTMBO {
    static class Extension {
        /// <summary>
        /// Convert uDPI ISA100 Transaction Request to uDTM ISA100 Transaction Request
        /// </summary>
        /// <param name="transactionRequest">uDPI ISA100 Transaction Request</param>
        /// <returns>uDTM ISA100 Transaction Request</returns>
        internal static uDTM.Common.DataContracts.TransactionRequest ToDtmTransactionRequest(uDPI.DataTypes.Communication.TransactionRequest transactionRequest) {

            // Validate the transaction request
            if (transactionRequest == null) {
                // A null request maps to null, so callers must be ready for a null result.
                return null;
            }
            // Convert to Read Request
            if (transactionRequest is ISA100ReadRequest) {
                var isa100ReadRequest = transactionRequest as ISA100ReadRequest;

                if (isa100ReadRequest == null) {

                    return null;
                }


                // A read request carries only its Id and the object and attribute it addresses;
                // there is no payload to send.
                return new uDTM.Common.DataContracts.ISA100ReadRequest {
                    Id = isa100ReadRequest.Id,
                    AttributeID = isa100ReadRequest.AttributeID,
                    ObjectID = isa100ReadRequest.ObjectID,
                };
            }
            else {
                // A write request carries the same three addressing fields plus CommunicationData,
                // the payload to be written.
                var isa100WriteRequest = transactionRequest as ISA100WriteRequest;

                if (isa100WriteRequest == null) {

                    return null;
                }

                // Represents the uDTM Communication ISA100WriteRequest
                return new uDTM.Common.DataContracts.ISA100WriteRequest {

                    Id = isa100WriteRequest.Id,
                    AttributeID = isa100WriteRequest.AttributeID,
                    ObjectID = isa100WriteRequest.ObjectID,
                    CommunicationData = isa100WriteRequest.CommunicationData,
                };
            }
        }

        /// <summary>
        /// Convert to uDPI Transaction Response
        /// </summary>
        /// <param name="transactionResponse">uDTM Transaction Response</param>
        /// <returns>uDPI Transaction Response</returns>
        internal static uDPI.DataTypes.Communication.TransactionResponse ToDpiTransactionResponse(uDTM.Common.DataContracts.TransactionResponse transactionResponse) {

            // Validate the transaction response.
            if (transactionResponse == null) {
                return null;
            }

            // Convert to uDPI ISA100 ReadResponse
            if (transactionResponse is uDTM.Common.DataContracts.ISA100ReadResponse) {
                // ErrorInformation and Status are dereferenced without a null check, so a read
                // response must have both set or this branch throws a NullReferenceException.
                var isa100ReadResponse = transactionResponse as uDTM.Common.DataContracts.ISA100ReadResponse;

                if (isa100ReadResponse == null) {

                    return null;
                }

                // Get the error response.
                var errorResponse = new uDPI.DataTypes.CommunicationError {
                    Error = isa100ReadResponse.ErrorInformation.Error,
                    ErrorCode = isa100ReadResponse.ErrorInformation.ErrorCode,
                    ErrorDescriptor = isa100ReadResponse.ErrorInformation.ErrorDescriptor
                };

                // The six status fields are copied one to one, so adding a status field to either
                // type needs a matching line here and in the write branch.
                var status = new ISA100Status {
                    ServiceFeedbackCode = isa100ReadResponse.Status.ServiceFeedbackCode,
                    StatusCode = isa100ReadResponse.Status.StatusCode,
                    AdditionalCode = isa100ReadResponse.Status.AdditionalCode,
                    AdditionalDescription = isa100ReadResponse.Status.AdditionalDescription,
                    ServiceFeebackDescription = isa100ReadResponse.Status.ServiceFeebackDescription,
                    StatusDescription = isa100ReadResponse.Status.StatusDescription,
                };

                // Represents the uDPI ISA100 ReadResponse
                return new ISA100ReadResponse {
                    Id = isa100ReadResponse.Id,
                    CommunicationData = isa100ReadResponse.CommunicationData,
                    ErrorInformation = errorResponse,
                    Status = status
                };
            }

            // Every response that is not a read lands here; only a write response is converted,
            // and a response of any other kind returns null.
            var isa100WriteResponse = transactionResponse as uDTM.Common.DataContracts.ISA100WriteResponse;

            if (isa100WriteResponse == null) {

                return null;
            }

            // Get the error response.
            var errorResponse1 = new uDPI.DataTypes.CommunicationError {
                Error = isa100WriteResponse.ErrorInformation.Error,
                ErrorCode = isa100WriteResponse.ErrorInformation.ErrorCode,
                ErrorDescriptor = isa100WriteResponse.ErrorInformation.ErrorDescriptor
            };

            // This uses the same mapping and has the same precondition as the read branch:
            // ErrorInformation and Status must be non-null.
            var status1 = new ISA100Status {
                ServiceFeedbackCode = isa100WriteResponse.Status.ServiceFeedbackCode,
                StatusCode = isa100WriteResponse.Status.StatusCode,
                AdditionalCode = isa100WriteResponse.Status.AdditionalCode,
                AdditionalDescription = isa100WriteResponse.Status.AdditionalDescription,
                ServiceFeebackDescription = isa100WriteResponse.Status.ServiceFeebackDescription,
                StatusDescription = isa100WriteResponse.Status.StatusDescription,
            };

            // Represents the uDPI ISA100 WriteResponse
            return new ISA100WriteResponse() {
                Id = isa100WriteResponse.Id,
                CommunicationData = isa100WriteResponse.CommunicationData,
                Status = status1,
                ErrorInformation = errorResponse1
            };
        }

        /// <summary>
        /// Returns the uDTM.DataTypes.FdtDataType from the given DataType string
        /// </summary>
        /// <param name="dtmDataType">Data type of the object as string</param>
        /// <returns></returns>
        internal static FdtDataType GetFdtDataType(this string dtmDataType) {
            // Matching is exact and case-sensitive, and several names share a result. For example,
            // "UInt24" and "Byte" both give UInt, "Bool" gives Bit, and "Time" gives Time_Value.
            // The bit width is dropped, so "Int8" and "Int32" both give Int.
            switch(dtmDataType) {
                case ("Bit"):
                case ("Bool"): {
                    return FdtDataType.Bit;
                }
                case ("Byte"):
                case ("UInt8"):
                case ("UInt16"):
                case ("UInt32"):
                case ("UInt24"): {
                    return FdtDataType.UInt;
                }
                case ("Int8"):
                case ("Int16"):
                case ("Int24"):
                case ("Int32"): {
                    return FdtDataType.Int;
                }
                case ("Float"): {
                    return FdtDataType.Float;
                }
                case ("Double"): {
                    return FdtDataType.Double;
                }
                case ("String"): {
                    return FdtDataType.String;
                }

                case("Packed"): {
                    return FdtDataType.Packed;
                }

                case("Time_Value"):
                case ("Time"): {
                    return FdtDataType.Time_Value;
                }

                case ("Duration"): {
                    return FdtDataType.Duration;
                }

                case ("Date"): {
                    return FdtDataType.Date;
                }

                case("Date_Time"): {
                    return FdtDataType.Date_Time;
                }

                case ("BitString8"):
                case ("BitString16"):
                case ("BitString32"):
                case ("BitString64"): {
                    return FdtDataType.BitString;
                }

                // A null, an unlisted name, or a listed name in another case such as "uint8" lands
                // here and is treated as Int rather than rejected.
                default: {
                    return FdtDataType.Int;
                }
            }
        }
    }
}
