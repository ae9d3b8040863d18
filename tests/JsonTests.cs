/*
 * Checks that CountryParser reads the countries array nested under result and fills missing fields
 * with defaults. It also checks that a result with no countries array gives an empty list.
 */
using PeldaNor;
using Xunit;

namespace Tests
{
    public class JsonTests
    {
        [Fact]
        public void CountryListIsReadFromTheNestedReplyAndMissingFieldsReadAsEmpty()
        {
            UnityMain.Run(() =>
            {
                var parser = new CountryParser();
                var countries = parser.Parse("{\"result\":{\"countries\":[{\"id\":351,\"name\":\"Portugal\",\"sms\":true},{\"name\":\"Spain\"}]}}");

                Assert.Equal(2, countries.Count);
                Assert.Equal(351, countries[0].CountryID);
                Assert.Equal("Portugal", countries[0].Name);
                Assert.True(countries[0].SMS);
                // The second entry has only a name, so its id reads as 0 and SMS as false.
                Assert.Equal(0, countries[1].CountryID);
                Assert.False(countries[1].SMS);

                Assert.Empty(parser.Parse("{\"result\":{}}"));
            });
        }
    }
}
