/*
 * Fetches groups and their computers from a remote server over HTTP or HTTPS and maps its JSON
 * into SpiceworksGroup and SpiceworksComputer objects. All requests pass through Get. Get resolves
 * a path against the base address, adds the prebuilt authorization header and reads the JSON as
 * XML through JsonReaderWriterFactory. The group overloads accept a group list that was already
 * fetched, so a caller can avoid a second groups request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using QuabeNix.ZALVOTODeploy.Spiceworks;

namespace QuabeNix.ZALVOTODeploy.Integration
{
    /// <summary>
    /// Client of a Spiceworks server: GET requests with basic authentication, answered in JSON.
    /// "groups" gives [{"id": 1, "name": "..."}], "groups/ID/computers" [{"name": "..."}].
    /// A refusal (a wrong password: 401) throws a WebException.
    /// </summary>
    public sealed class SpiceworksServer
    {
        private readonly Uri _address;
        private readonly string _authorization;

        public SpiceworksServer(Uri address, string userName, string password)
        {
            _address = address;
            // Built once in the constructor. The header value is the UTF-8 bytes of user:password
            // in Base64; for example, user a and password b give Basic YTpi.
            _authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password));
        }

        public IEnumerable<SpiceworksGroup> GetAllGroups()
        {
            return Get("groups").Select(item => new SpiceworksGroup((int) item.Element("id"), (string) item.Element("name")));
        }

        public SpiceworksGroup GetGroup(int collectionId, IEnumerable<SpiceworksGroup> groups)
        {
            // A null list fetches all groups first. First throws InvalidOperationException when no
            // group has the id.
            return (groups ?? GetAllGroups()).First(item => item.CollectionId == collectionId);
        }

        public IEnumerable<SpiceworksComputer> GetGroupComputers(SpiceworksGroup group)
        {
            return Get("groups/{0}/computers".FormatWith(group.CollectionId)).Select(item => new SpiceworksComputer((string) item.Element("name")));
        }

        public IEnumerable<SpiceworksComputer> GetGroupComputers(int collectionId, IEnumerable<SpiceworksGroup> groups)
        {
            return GetGroupComputers(GetGroup(collectionId, groups));
        }

        /// <summary>
        /// The items of the JSON array the server answers.
        /// </summary>
        private IEnumerable<XElement> Get(string path)
        {
            // Relative resolution needs the base address to end in a slash. With a base ending in
            // .../api/, the path groups becomes .../api/groups; without the slash, api itself
            // would be replaced.
            var request = WebRequest.Create(new Uri(_address, path));
            request.Headers[HttpRequestHeader.Authorization] = _authorization;
            using (var response = request.GetResponse())
            using (var reader = JsonReaderWriterFactory.CreateJsonReader(response.GetResponseStream(), XmlDictionaryReaderQuotas.Max))
            {
                // The JSON reader maps the array to a root element whose children are the items.
                // ToList reads them all before the response is disposed.
                return XElement.Load(reader).Elements().ToList();
            }
        }
    }
}
