/*
 * Pins the JSON names that the request and response models use with Newtonsoft.Json. It serializes
 * the sign-in and auth requests, and reads back a sign-in response written with the short wire
 * names.
 */
using System;
using System.Linq;
using FenbeZa.ServiceModels.Auth;
using FenbeZa.ServiceModels.Media;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DorsaNo.Tests
{
    public class WireContractTests
    {
        [Fact]
        public void RequestsCarryWireNamesAndResponseReadsBack()
        {
            var id = Guid.NewGuid();
            var login = JObject.Parse(JsonConvert.SerializeObject(new LoginDetails(id, "a@b.c", "pw", "key")));
            // The ordinal sort makes the check independent of property order; apiKey comes before
            // appInstId because 'i' sorts before 'p'.
            Assert.Equal(new[] { "apiKey", "appInstId", "eml", "pwd" }, login.Properties().Select(p => p.Name).OrderBy(n => n, StringComparer.Ordinal));
            Assert.Equal(("a@b.c", "pw"), ((string)login["eml"], (string)login["pwd"]));
            var auth = JObject.Parse(JsonConvert.SerializeObject(new AuthDetails("key", id, id)));
            Assert.Equal(new[] { "apiKey", "appInstId", "usrId" }, auth.Properties().Select(p => p.Name).OrderBy(n => n, StringComparer.Ordinal));

            // Media type 1 must read as MediaType.Audio, and the SAS key keeps its capital letters
            // on the wire.
            var response = JsonConvert.DeserializeObject<LoginResponse>(
                "{\"usrId\":\"" + id + "\",\"comps\":[{\"id\":7,\"name\":\"N\",\"descr\":\"D\",\"eml\":\"e@x\",\"url\":\"x.org\"," +
                "\"media\":[{\"id\":3,\"type\":1,\"disp\":\"Song\",\"filename\":\"s.wav\",\"SAS\":\"?sig=1\"}]}]}");
            Assert.Equal(id, response.UserId);
            var company = Assert.Single(response.Companies);
            Assert.Equal((7, "N", "D", "e@x", "x.org"), (company.Id, company.Name, company.Description, company.Email, company.URL));
            var media = Assert.Single(company.MediaItems);
            Assert.Equal((3, MediaType.Audio, "Song", "s.wav", "?sig=1"), (media.Id, media.Type, media.Display, media.Filename, media.SAS));
        }
    }
}
