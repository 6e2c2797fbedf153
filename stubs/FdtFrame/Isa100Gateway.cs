// Stand-in for the ISA100 gateway (the communication DTM the frame hands to the device DTM): it
// answers connect, connect-port, read, write and disconnect requests asynchronously through the
// events sink, with fresh communication and port references, against the simulated device.
using System;
using System.Threading;
using Jigfdt.Fdt100;
using uDTM.DataTypes.ISA100;

namespace FdtFrame
{
    public class Isa100Gateway : IFdtCommunication
    {
        #region Constants
        /// <summary>ISA100 status code the gateway answers for an attribute the device does not hold.</summary>
        public const uint ObjectAccessDenied = 3;
        #endregion

        #region Fields
        private readonly SimulatedDevice _Device;
        private IFdtCommunicationEvents _Sink;
        #endregion

        public Isa100Gateway(SimulatedDevice device)
        {
            _Device = device;
        }

        #region IFdtCommunication
        public bool ConnectRequest(IFdtCommunicationEvents callback, string invokeId, string protocolId, string xmlData)
        {
            ISA100Communication request = ISA100Communication.ParseResponse(xmlData);
            if (callback == null || request == null || request.ConnectRequest == null)
            {
                return false;
            }
            _Sink = callback;
            var response = new ISA100Communication
            {
                ConnectResponse = new ISA100ConnectResponse { CommunicationReference = Guid.NewGuid().ToString(), Status = Ok() }
            };
            Answer(() => _Sink.OnConnectResponse(invokeId, response.GetRequest()));
            return true;
        }

        public bool TransactionRequest(string invokeId, string xmlData)
        {
            ISA100Communication request = ISA100Communication.ParseResponse(xmlData);
            if (_Sink == null || request == null)
            {
                return false;
            }
            var response = new ISA100Communication();
            if (request.ConnectPortRequest != null)
            {
                response.ConnectPortResponse = new ISA100ConnectPortResponse { PortCommunicationReference = Guid.NewGuid().ToString(), Status = Ok() };
            }
            else if (request.DisconnectPortRequest != null)
            {
                response.DisconnectPortResponse = new ISA100DisconnectPortResponse { PortCommunicationReference = request.DisconnectPortRequest.PortCommunicationReference, Status = Ok() };
            }
            else if (request.ReadRequest != null)
            {
                byte[] data = _Device.Read(request.ReadRequest.AccessSpecificationVar.ObjectId, request.ReadRequest.AccessSpecificationVar.AttributeId);
                response.ReadResponse = new ReadResponse
                {
                    PortCommunicationReference = request.ReadRequest.PortCommunicationReference,
                    Status = data == null ? Denied() : Ok(),
                    CommunicationData = new CommunicationData { ByteArray = SimulatedDevice.ToHex(data) }
                };
            }
            else if (request.WriteRequest != null)
            {
                bool written = _Device.Write(request.WriteRequest.AccessSpecificationVar.ObjectId, request.WriteRequest.AccessSpecificationVar.AttributeId,
                    SimulatedDevice.FromHex(request.WriteRequest.CommunicationData == null ? null : request.WriteRequest.CommunicationData.ByteArray));
                response.WriteResponse = new WriteResponse { PortCommunicationReference = request.WriteRequest.PortCommunicationReference, Status = written ? Ok() : Denied() };
            }
            else
            {
                return false;
            }
            Answer(() => _Sink.OnTransactionResponse(invokeId, response.GetRequest()));
            return true;
        }

        public bool DisconnectRequest(string invokeId, string xmlData)
        {
            ISA100Communication request = ISA100Communication.ParseResponse(xmlData);
            if (_Sink == null || request == null || request.DisconnectRequest == null)
            {
                return false;
            }
            var response = new ISA100Communication
            {
                DisconnectResponse = new ISA100DisconnectResponse { CommunicationReference = request.DisconnectRequest.CommunicationReference, Status = Ok() }
            };
            Answer(() => _Sink.OnDisconnectResponse(invokeId, response.GetRequest()));
            return true;
        }
        #endregion

        #region Helpers
        private static void Answer(Action answer)
        {
            ThreadPool.QueueUserWorkItem(S => answer());
        }

        private static ISA100ServiceStatus Ok()
        {
            return new ISA100ServiceStatus { ServiceFeedbackCode = 0, StatusCode = 0 };
        }

        private static ISA100ServiceStatus Denied()
        {
            return new ISA100ServiceStatus { ServiceFeedbackCode = 0, StatusCode = ObjectAccessDenied, StatusDescription = "object access denied" };
        }
        #endregion
    }
}
