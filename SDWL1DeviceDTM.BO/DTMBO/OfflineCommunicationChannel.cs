using System;
using uDTM.Common.DtmCommunication;
using uDPI.Communication;
using uDPI.Log;
using uDPI.Device;
using uDPI.DataTypes.Communication;
using uDPI.DataTypes;
using uDPI.Util;
using uDPI.DataTypes.DataValues;

namespace SDWL1DeviceDTM.BO.DTMBO
{
    /// <summary>
    /// OfflineCommunicationChannel which provides the interface for communication when the device is offline.
    /// </summary>
    public class OfflineCommunicationChannel : IOfflineCommunicationChannel
    {
        #region Member variables

        /// <summary>
        /// Performs the stored-data reads and writes; cleared by Dispose, after which BeginRead,
        /// BeginWrite, EndRead and EndWrite cannot be used.
        /// </summary>
        private IOfflineCommunication _OfflineCommunication;
        /// <summary>
        /// Must be set through Device before any read result is converted, because ToDpiReadResult
        /// returns null while it is unset.
        /// </summary>
        private IServerDevice _Device;
        private ILogger _Log;

        #endregion Member variables

        #region Properties

        /// <summary>
        /// Gets or Sets the Device
        /// </summary>
        public IServerDevice Device
        {
            get
            {
                return _Device;
            }
            set
            {
                _Device = value;
            }
        }

        #endregion Properties


        /// <summary>
        /// Class parameterized constructor
        /// </summary>
        /// <param name="offlineCommunication">IOfflineCommunication</param>
        /// <param name="logger">ILogger</param>
        public OfflineCommunicationChannel(IOfflineCommunication offlineCommunication, ILogger logger)
        {
            // The device is not passed in here; it arrives later through the Device property, so a
            // freshly built channel cannot convert read results yet.
            _OfflineCommunication = offlineCommunication;
            _Log = logger;
        }

        /// <summary>
        /// Disabling communication is not supported on the offline channel.
        /// </summary>
        /// <param name="disconnectRequest">disconnectRequest</param>
        /// <param name="asyncCallback">asyncCallback</param>
        /// <param name="asyncState">asyncState</param>
        /// <returns>IAsyncResult</returns>
        public IAsyncResult BeginDisableCommunication(uDPI.DataTypes.Communication.DisconnectRequest disconnectRequest, AsyncCallback asyncCallback, object asyncState)
        {
            // The offline channel has no link to open or close, so every connect and disconnect
            // call throws NotSupportedException instead of completing.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Disabling communication is not supported on the offline channel.
        /// </summary>
        /// <param name="asyncResult">asyncResult</param>
        /// <returns>DisconnectResponse</returns>
        public DisconnectResponse EndDisableCommunication(IAsyncResult asyncResult)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Enabling communication is not supported on the offline channel.
        /// </summary>
        /// <param name="connectRequest">connectRequest</param>
        /// <param name="asyncCallback">asyncCallback</param>
        /// <param name="asyncState">asyncState</param>
        /// <returns>IAsyncResult</returns>
        public IAsyncResult BeginEnableCommunication(uDPI.DataTypes.Communication.ConnectRequest connectRequest, AsyncCallback asyncCallback, object asyncState)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Enabling communication is not supported on the offline channel.
        /// </summary>
        /// <param name="asyncResult">asyncResult</param>
        /// <returns>ConnectResponse</returns>
        public ConnectResponse EndEnableCommunication(IAsyncResult asyncResult)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Receives the asynchronous notification to Read Parameters of connected device.
        /// </summary>
        /// <param name="readRequest">readRequest</param>
        /// <param name="asyncCallback">asyncCallback</param>
        /// <param name="asyncState">asyncState</param>
        /// <returns>IAsyncResult</returns>
        public IAsyncResult BeginRead(ReadSpecifier readRequest, AsyncCallback asyncCallback, object asyncState)
        {
            // A null request yields a null IAsyncResult rather than an exception, so callers must
            // check the result before calling EndRead.
            if (readRequest == null)
                return null;

            // Call the DataContracts for DTM communication
            uDTM.Common.DataContracts.ReadSpecifier readSpecifier = new uDTM.Common.DataContracts.ReadSpecifier(readRequest.Name, readRequest.Path);

            // Call the dtm communication interface to read offline parameters
            return _OfflineCommunication.BeginRead(readSpecifier, asyncCallback, asyncState);
        }

        /// <summary>
        /// Handles the End Event of the Read callback
        /// </summary>
        /// <param name="asyncResult">asyncResult</param>
        /// <returns>ReadReponse</returns>
        public ReadResult EndRead(IAsyncResult asyncResult)
        {
            // Call the dtm communication interface
            uDTM.Common.DataContracts.ReadResult res = _OfflineCommunication.EndRead(asyncResult);

            // A null result from the offline store is passed on as null rather than converted.
            if (res == null)
                return null;

            // Convert the response to the DPI structure
            return ToDpiReadResult(res);
        }

        /// <summary>
        /// Receives the asynchronous notification to Write Parameters of connected device.
        /// </summary>
        /// <param name="writeRequest">writeRequest</param>
        /// <param name="asyncCallback">asyncCallback</param>
        /// <param name="asyncState">asyncState</param>
        /// <returns>IAsyncResult</returns>
        public IAsyncResult BeginWrite(WriteSpecifier writeRequest, AsyncCallback asyncCallback, object asyncState)
        {
            // The value is taken from writeRequest.Value.Value, so a request whose Value is null
            // fails on that access, not in this null check.
            if (writeRequest == null)
                return null;

            // Call the DataContracts for DTM communication
            uDTM.Common.DataContracts.WriteSpecifier writeSpecifier = new uDTM.Common.DataContracts.WriteSpecifier(writeRequest.Name, writeRequest.Path, writeRequest.Value.Value);

            // Call the dtm communication interface to write offline parameters
            return _OfflineCommunication.BeginWrite(writeSpecifier, asyncCallback, asyncState);
        }

        /// <summary>
        /// Handles the End Event of the Write callback
        /// </summary>
        /// <param name="asyncResult">asyncResult</param>
        /// <returns>WriteResponse</returns>
        public WriteResult EndWrite(IAsyncResult asyncResult)
        {
            // Call the dtm communication interface
            uDTM.Common.DataContracts.WriteResult writeResponse = _OfflineCommunication.EndWrite(asyncResult);
            // A null write result from the offline store is passed on as null rather than
            // converted.
            if (writeResponse == null)
                return null;

            // Convert the response to the DPI structure
            return ToDpiWriteResult(writeResponse);
        }

        /// <summary>
        /// To convert the DTM read response to DPI readresponse.
        /// </summary>
        /// <param name="readresponse">Read response</param>
        /// <returns>Read response</returns>
        internal ReadResult ToDpiReadResult(uDTM.Common.DataContracts.ReadResult readresponse)
        {
            // The value's data type comes from the device configuration, so without a device or
            // configuration there is no way to type the raw value and the result is dropped.
            if (readresponse == null || _Device == null || _Device.FDADeviceConfiguration == null)
                return null;

            //create the valdef
            var variableDef = _Device.FDADeviceConfiguration.GetVariableDefinition(readresponse.Name);
            // A name unknown to the device configuration gives a null result, even if the offline
            // store returned a value for it.
            if (variableDef == null)
                return null;

            // The raw stored value is wrapped into a typed DataValue using the variable's declared
            // data type; the timestamps and status code are copied unchanged.
            ReadResult readres = new ReadResult()
            {
                Name = readresponse.Name,
                Value = DataValue.GetDataValue(DPIUtility.GetDataType(variableDef.DataType), readresponse.Value),
                ServerTimestamp = readresponse.ServerTimestamp,
                SourceTimestamp = readresponse.SourceTimestamp,
                StatusCode = readresponse.StatusCode,
            };

            // Diagnostic info is only carried over when it has error text; otherwise
            // DiagnosticInfo is left unset.
            if (readresponse.DiagnosticInfo != null && readresponse.DiagnosticInfo.ErrorText != null)
            {
                readres.DiagnosticInfo = new DiagnosticInformation(new LocalizedText(readresponse.DiagnosticInfo.ErrorText.Locale, readresponse.DiagnosticInfo.ErrorText.Text));
            }

            return readres;
        }

        /// <summary>
        /// To convert the DTM write response to DPI write response
        /// </summary>
        /// <param name="writeResponse">Write response</param>
        /// <returns>Write response</returns>
        internal WriteResult ToDpiWriteResult(uDTM.Common.DataContracts.WriteResult writeResponse)
        {
            // Unlike the read conversion, this needs no device configuration, because a write
            // result carries no value to type.
            if (writeResponse == null)
                return null;
            DiagnosticInformation diag = null;
            if (writeResponse.DiagnosticInfo != null && writeResponse.DiagnosticInfo.ErrorText != null)
            {
                diag = new DiagnosticInformation(new LocalizedText(writeResponse.DiagnosticInfo.ErrorText.Locale, writeResponse.DiagnosticInfo.ErrorText.Text));
            }

            // The DTM result code is assigned to a DPI StatusCode here.
            StatusCode statusCode = writeResponse.ResultCode;
            return new WriteResult(writeResponse.Name, statusCode, diag);
        }

        /// <summary>
        /// Dispose the object.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose.
        /// </summary>
        /// <param name="isDisposable"></param>
        public void Dispose(bool isDisposable)
        {
            if (isDisposable)
            {
                // Only the references are dropped; the communication object is not disposed here.
                _Device = null;
                _OfflineCommunication = null;
            }
        }
    }
}
