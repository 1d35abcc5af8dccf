/*
 * Sends a ContractRequest to the broker and decides from the serialized reply whether to accept
 * it, try again, or give up. TryToGetBrokerResponse calls PutRequestAsync and serializes the
 * reply. CheckBrokerResponse then sorts the reply into OK, NO_SUPPORT or EXCEPTION_DATA. Only
 * EXCEPTION_DATA leads to another try, up to three in all, and any result other than OK ends in
 * null. PutRequestAsync bounds each request with a 120-second cancellation token and turns any
 * failure into null. The BrokerRequestAgent is created on first use and kept for the life of the
 * sender.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Evritra.Modern.ImController.ImClient.Models;
using Evritra.Modern.ImController.ImClient.Services;
using Evritra.Modern.Utilities.Services;

namespace PlugIn_Harmony.DependDlls
{
    [ExcludeFromCodeCoverage]
    public class ContractSender
    {
        /// <summary>
        /// OK means a usable reply, NO_SUPPORT stops the tries at once, and EXCEPTION_DATA asks for
        /// another try.
        /// </summary>
        private enum BrokerResponseStatus
        {
            OK = 0,
            NO_SUPPORT = 1,
            EXCEPTION_DATA = 2
        }

        private BrokerRequestAgent _brokerRequestAgent;

        /// <summary>
        /// This function to try to get the BrokerResponse, if there is any expectation
        /// including the communicate issue or abnormal data, system only try 3 times
        /// </summary>
        /// <param name="contractRequest"></param>
        /// <returns></returns>
        public async Task<BrokerResponse> TryToGetBrokerResponse(ContractRequest contractRequest)
        {
            BrokerResponseStatus brokerResponseStatus = BrokerResponseStatus.NO_SUPPORT;

            BrokerResponse brokerResponse = await PutRequestAsync(contractRequest);
            // A null reply from PutRequestAsync serializes into empty text, which
            // CheckBrokerResponse marks EXCEPTION_DATA, so a timeout or a communication error is
            // tried again.
            string brokerResponseString = Serializer.Serialize(brokerResponse);
            brokerResponseStatus = CheckBrokerResponse(brokerResponseString);
            if (brokerResponseStatus == BrokerResponseStatus.OK)
            {
                return brokerResponse;
            }

            // A NO_SUPPORT result skips this block and yields null after one try. Example:
            // EXCEPTION_DATA followed by OK returns the second reply, while three EXCEPTION_DATA
            // results in a row return null.
            if (brokerResponseStatus == BrokerResponseStatus.EXCEPTION_DATA)
            {
                //Try 2nd time
                brokerResponse = await PutRequestAsync(contractRequest);
                brokerResponseString = Serializer.Serialize(brokerResponse);
                brokerResponseStatus = CheckBrokerResponse(brokerResponseString);
                if (brokerResponseStatus == BrokerResponseStatus.OK)
                {
                    return brokerResponse;
                }

                if (brokerResponseStatus == BrokerResponseStatus.EXCEPTION_DATA)
                {
                    //Try 3rd time
                    brokerResponse = await PutRequestAsync(contractRequest);
                    brokerResponseString = Serializer.Serialize(brokerResponse);
                    brokerResponseStatus = CheckBrokerResponse(brokerResponseString);
                    if (brokerResponseStatus == BrokerResponseStatus.OK)
                    {
                        return brokerResponse;
                    }

                    return null;
                }

                return null;
            }

            return null;
        }

        private async Task<BrokerResponse> PutRequestAsync(ContractRequest contractRequest)
        {
            // Stays null when the request throws, when it is cancelled after 120 seconds, or when
            // the retrieval task faults, because the empty catch below swallows every exception.
            BrokerResponse finalResponse = null;
            try
            {
                // Set the maximum time for the Broker request
                using (var cts = new CancellationTokenSource(TimeSpan.FromSeconds(120)))
                {
                    // MakeRequestAsync returns a holder whose ResponseRetreivalTask carries the
                    // actual reply. Both awaits sit inside the using block, so the token is not
                    // disposed until the reply has arrived.
                    var brokerResponseTask = await BrokerRequestAgent.MakeRequestAsync(contractRequest, ResponseFunction, cts.Token);
                    finalResponse = await brokerResponseTask.ResponseRetreivalTask;
                }
            }
            catch (Exception)
            {
            }

            return finalResponse;
        }

        private BrokerResponseStatus CheckBrokerResponse(string xmlString)
        {
            BrokerResponseStatus brokerResponseStatus = BrokerResponseStatus.NO_SUPPORT;

            XmlDocument xmldoc = new XmlDocument();

            try
            {
                if (string.IsNullOrEmpty(xmlString))
                {
                    return BrokerResponseStatus.EXCEPTION_DATA;
                }

                xmldoc.LoadXml(xmlString);

                if (xmldoc.HasChildNodes)
                {
                    // If the text has no BrokerResponse element, node is null and the next line
                    // throws. The general catch turns that into NO_SUPPORT, so such replies are
                    // not tried again.
                    XmlNode node = xmldoc.SelectSingleNode("//BrokerResponse");
                    if (node.HasChildNodes)
                    {
                        XmlNodeList nodes = node.ChildNodes;
                        // Exactly two children are expected. Any other count, like an element with
                        // no children, becomes EXCEPTION_DATA and is tried again.
                        if (nodes.Count == 2)
                        {
                            // The BrokerResponse's own ResultCode child, not one in the payload.
                            int code = Convert.ToInt32(node.SelectSingleNode("ResultCode").InnerText);
                            // A nonzero code gives NO_SUPPORT. A non-numeric ResultCode throws
                            // FormatException, and a missing one throws on null; both also end as
                            // NO_SUPPORT.
                            if (code == 0)
                            {
                                try
                                {
                                    // Walks four levels of first children down from the first
                                    // BrokerResponse child. A missing level throws and is caught
                                    // as EXCEPTION_DATA. An empty innermost node leaves the
                                    // starting NO_SUPPORT in place.
                                    if (!string.IsNullOrEmpty(nodes[0].ChildNodes[0].ChildNodes[0].ChildNodes[0].InnerXml))
                                    {
                                        brokerResponseStatus = BrokerResponseStatus.OK;
                                    }


                                }
                                catch (Exception)
                                {
                                    brokerResponseStatus = BrokerResponseStatus.EXCEPTION_DATA;
                                }

                            }
                            else
                            {
                                brokerResponseStatus = BrokerResponseStatus.NO_SUPPORT;
                            }
                        }
                        else
                        {
                            brokerResponseStatus = BrokerResponseStatus.EXCEPTION_DATA;
                        }
                    }
                    else
                    {
                        brokerResponseStatus = BrokerResponseStatus.EXCEPTION_DATA;
                    }
                }
            }
            catch (FormatException)
            {
                // Every exception that escapes the checks above, including a parse error on
                // malformed text, maps to NO_SUPPORT, which stops further tries.
                return BrokerResponseStatus.NO_SUPPORT;
            }
            catch (System.Xml.XmlException)
            {
                return BrokerResponseStatus.NO_SUPPORT;
            }
            catch (System.Xml.XPath.XPathException)
            {
                return BrokerResponseStatus.NO_SUPPORT;
            }
            catch (Exception)
            {
                return BrokerResponseStatus.NO_SUPPORT;
            }

            return brokerResponseStatus;
        }


        /// <summary>
        /// Created on first access and reused by every later request from this sender.
        /// </summary>
        private BrokerRequestAgent BrokerRequestAgent => _brokerRequestAgent ?? (_brokerRequestAgent = new BrokerRequestAgent());

        /// <summary>
        ///  Always returns false as we are only concerned with the first valid response from any subscriber
        /// </summary>
        private Func<BrokerResponseTask, bool> ResponseFunction = delegate (BrokerResponseTask response)
        {
            return false;
        };
    }
}
