// Stand-in for the maker's ImController client: the contract request and broker response models,
// the broker agent and the XML serializer. The broker hands each request to the stand-in device
// plugin (stubs/DevicePlugin); its error reply gets a ResultCode other than 0.
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Evritra.Modern.ImController.ImClient.Models;

namespace Evritra.Modern.ImController.ImClient.Models
{
    [XmlRoot("ContractRequest")]
    public class ContractRequest
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("Command")]
        public ContractCommandRequest Command { get; set; }
    }

    public class ContractCommandRequest
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("requestType")]
        public string RequestType { get; set; }

        [XmlElement("Parameter")]
        public string Parameter { get; set; }
    }

    /// <summary>The plugin's reply element; its children are the reply.</summary>
    [XmlRoot("ContractResponse")]
    public class ContractResponse
    {
        [XmlAnyElement]
        public XmlElement[] Elements { get; set; }
    }

    public class BrokerResponseTask
    {
        public ContractResponse ContractResponse { get; set; }

        [XmlIgnore]
        public Task<BrokerResponse> ResponseRetreivalTask { get; set; }
    }

    [XmlRoot("BrokerResponse")]
    public class BrokerResponse
    {
        public BrokerResponseTask Task { get; set; }

        public int ResultCode { get; set; }
    }
}

namespace Evritra.Modern.ImController.ImClient.Services
{
    public class BrokerRequestAgent
    {
        public Task<BrokerResponseTask> MakeRequestAsync(ContractRequest request, Func<BrokerResponseTask, bool> responseFunction, CancellationToken cancellationToken)
        {
            var reply = new XmlDocument();
            reply.LoadXml(new DevicePlugin.PluginEntry().HandleAppRequest(Evritra.Modern.Utilities.Services.Serializer.Serialize(request), null, null));
            var error = (XmlElement)reply.SelectSingleNode("/ContractResponse/Error");
            var task = new BrokerResponseTask { ContractResponse = new ContractResponse { Elements = reply.DocumentElement.ChildNodes.OfType<XmlElement>().ToArray() } };
            var response = new BrokerResponse { Task = task, ResultCode = error == null ? 0 : int.Parse(error.GetAttribute("code")) };
            task.ResponseRetreivalTask = Task.FromResult(response);
            return Task.FromResult(task);
        }
    }
}

namespace Evritra.Modern.Utilities.Services
{
    public static class Serializer
    {
        public static string Serialize(object value)
        {
            if (value == null)
            {
                return "";
            }
            using (var writer = new StringWriter())
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
                return writer.ToString();
            }
        }
    }
}
