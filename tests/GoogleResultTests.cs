/*
 * Pins down how GoogleResult pulls a property listing out of one search result's link, title, cite
 * and snippet: the listing number, street number, state, address, domain and a Key built from
 * them. The tests trace which source each field comes from and when no Key is made. They then
 * check that GoogleResults keeps the first result for each Key and that the text forms have a
 * fixed layout.
 */
using System;
using SelnoNia.parsers;
using Xunit;

namespace SelnoNia.Tests
{
    public class GoogleResultTests
    {
        /// <summary>
        /// Snippet label whose number becomes Mlsid wherever a test passes it as the snippet.
        /// </summary>
        const string Label = "MLS ID #: 1234567";

        static GoogleResult Listing()
        {
            // The link is a /url?q= redirect with an escaped ampersand, and the title has bold
            // tags; the next test expects Href as the bare target and Title without tags.
            return new GoogleResult("/url?q=http://www.site.com/homes/main-st&amp;sa=U", "<b>123 Main St</b>, Springfield, IL 62701",
                "www.site.com/homes/main-st", "Nice home.<br>" + Label);
        }

        [Fact]
        public void ReadsAListingFromASearchResult()
        {
            GoogleResult r = Listing();
            Assert.Equal("http://www.site.com/homes/main-st", r.Href);
            Assert.Equal("www.site.com", r.Domain);
            Assert.Equal("123 Main St, Springfield, IL 62701", r.Title);
            Assert.Equal("1234567", r.Mlsid);
            Assert.Equal("123", r.Addressnumber);
            Assert.Equal("IL", r.State);
            Assert.Equal("123 Main St, Springfield", r.Address);
            Assert.NotNull(r.Key);
        }

        // Each row holds one source of the listing number; the first also has a later one, which loses.
        [Theory]
        [InlineData("http://www.a.com/p", "Home MLS# 2345678", "www.a.com/p", Label, "1234567")]
        [InlineData("http://www.a.com/p", "Home MLS# 2345678", "www.a.com/p", "", "2345678")]
        [InlineData("http://www.a.com/mls-3456789/home", "Home", "www.a.com/p", "", "3456789")]
        [InlineData("http://www.a.com/homes/mls3456789", "Home", "www.a.com/p", "", "3456789")]
        [InlineData("http://www.a.com/p", "Home", "www.a.com/homes/4567890.html", "", "4567890")]
        [InlineData("http://www.a.com/p", "Home", "www.a.com/homes/oak-5678901", "", "5678901")]
        [InlineData("http://www.a.com/p", "Home", "www.a.com/mls_6789012_oak", "", "6789012")]
        [InlineData("http://www.a.com/homes/7890123", "Home", "www.a.com/p", "", "7890123")]
        [InlineData("http://www.a.com/homes/8901234/oak", "Home", "www.a.com/p", "", "8901234")]
        [InlineData("http://www.a.com/homes/9012345-oak", "Home", "www.a.com/p", "", "9012345")]
        public void FindsTheListingNumberInItsSources(string href, string title, string cite, string snip, string mlsid)
        {
            // Only the first row has two sources, so only the snippet-over-title order is pinned.
            // The other rows show forms found on their own: mls with or without a dash in the
            // link, the number as a cite file name or suffix, and a bare number as a link segment.
            Assert.Equal(mlsid, new GoogleResult(href, title, cite, snip).Mlsid);
        }

        /// <summary>
        /// A pipe or dash before the address drops that prefix from Title; with two dashes, as in
        /// the third row, the whole title is kept and Address loses the city.
        /// </summary>
        [Theory]
        [InlineData("Home | 45 Elm St, Dallas, TX 75201", "45 Elm St, Dallas, TX 75201", "45", "45 Elm St, Dallas")]
        [InlineData("Home - 45 Elm St, Dallas, TX 75201", "45 Elm St, Dallas, TX 75201", "45", "45 Elm St, Dallas")]
        [InlineData("Home - Dallas - 45 Elm St, TX", "Home - Dallas - 45 Elm St, TX", "45", "45 Elm St")]
        public void ReadsTheAddressFromTheTitleForms(string title, string keptTitle, string number, string address)
        {
            GoogleResult r = new GoogleResult("http://www.a.com/p", title, "www.a.com/p", Label);
            Assert.Equal(keptTitle, r.Title);
            Assert.Equal(number, r.Addressnumber);
            Assert.Equal("TX", r.State);
            Assert.Equal(address, r.Address);
        }

        /// <summary>
        /// With no state in the title, the state comes from a cite segment, a lower case -tx-
        /// before a zip in the link, or a link segment.
        /// </summary>
        [Theory]
        [InlineData("http://www.a.com/p", "www.a.com/TX/homes")]
        [InlineData("http://www.a.com/12-Oak-tx-78701", "www.a.com/p")]
        [InlineData("http://www.a.com/TX/oak", "www.a.com/p")]
        public void FallsBackToTheCiteAndLinkForTheState(string href, string cite)
        {
            Assert.Equal("TX", new GoogleResult(href, "12 Oak Ln", cite, Label).State);
        }

        [Fact]
        public void ReadsStreetNumberAndAddressFromTheLink()
        {
            // Address is rebuilt from the link with dashes turned to spaces, dropping the Lot word
            // and the trailing listing number.
            GoogleResult r = new GoogleResult("http://www.a.com/Lot-45-Oak-Rd-Austin-1234567", "Oak home", "www.a.com/TX", Label);
            Assert.Equal("1234567", r.Mlsid);
            Assert.Equal("45", r.Addressnumber);
            Assert.Equal("45 Oak Rd Austin", r.Address);
            Assert.NotNull(r.Key);
        }

        [Fact]
        public void ReadsAResultWhoseLinkIsNotAbsolute()
        {
            // Without a scheme the link gives an empty Domain, so ToString starts with a comma;
            // the state comes from the cite and both numbers from the link path.
            GoogleResult r = new GoogleResult("www.a.com/homes/12-Oak-Ln/7654321", "Oak home", "www.a.com/TX", "");
            Assert.Equal("", r.Domain);
            Assert.NotNull(r.Key);
            Assert.StartsWith(", mls: 7654321, state: TX, address num: 12", r.ToString());
        }

        /// <summary>
        /// In the second row the only number found, 12345, equals the street number, and no Key is
        /// expected.
        /// </summary>
        [Theory]
        [InlineData("123 Main St, Springfield, IL 62701", "No number here")]
        [InlineData("12345 Main St, Springfield, IL", "MLS ID #: 12345")]
        public void MakesNoKeyWithoutADistinctListingNumber(string title, string snip)
        {
            Assert.Null(new GoogleResult("http://www.a.com/p", title, "www.a.com/p", snip).Key);
        }

        [Fact]
        public void KeepsOneResultPerListing()
        {
            GoogleResult first = Listing();
            // Another site, Street in place of St, and a state that appears only in the link still
            // give first's Key.
            GoogleResult other = new GoogleResult("http://www.b.com/IL/main/1234567", "123 Main Street", "www.b.com/IL", "");
            GoogleResults results = new GoogleResults();
            results.Add(first);
            results.Add(other);
            Assert.Equal(first.Key, other.Key);
            Assert.Single(results);
            Assert.Same(first, results[first.Key]);
            Assert.Same(first, new GoogleResults(results)[first.Key]);
            // Adding under a taken Key directly throws, whereas Add(result) keeps the first result
            // quietly; a result with no Key throws ArgumentNullException.
            Assert.Throws<ArgumentException>(() => results.Add(first.Key, other));
            Assert.Throws<ArgumentNullException>(() => results.Add(new GoogleResult("http://www.a.com/p", "Home", "www.a.com/p", "")));
        }

        [Fact]
        public void GivesOneListingFoundOnTwoSitesOneKey()
        {
            GoogleResults results = new GoogleResults();
            results.Add(new GoogleResult("http://www.a.com/p", "12 Oak Ln, Austin, TX 78701", "www.a.com/p", Label));
            results.Add(new GoogleResult("http://www.b.com/listing/12-Oak-Ln-Austin/1234567", "Oak home", "www.b.com/austin_tx_homes/1234567", ""));
            Assert.Single(results);
        }

        [Fact]
        public void GivesListingsInTwoStatesTwoKeys()
        {
            GoogleResults results = new GoogleResults();
            results.Add(new GoogleResult("http://www.a.com/p", "12 Oak Ln, Austin, TX 78701", "www.a.com/p", "MLS ID #: 7654321"));
            // The same number and street in two states give two keys, so the state counts in the
            // Key.
            results.Add(new GoogleResult("http://www.a.com/p", "12 Oak Ln, Springfield, IL 62701", "www.a.com/p", "MLS ID #: 7654321"));
            Assert.Equal(2, results.Count);
        }

        [Fact]
        public void DescribesAResultAsText()
        {
            GoogleResult r = Listing();
            // ToString breaks before the address with CRLF; ToLongString leads with the Key, puts
            // a tab after each label, and turns the snippet's br into CRLF.
            Assert.Equal("www.site.com, mls: 1234567, state: IL, address num: 123, \r\naddress: 123 Main St, Springfield", r.ToString());
            Assert.Equal("key: \t" + r.Key + ", \tmls: \t1234567, \tstate: \tIL, \taddress num: \t123\r\naddress: \t123 Main St, Springfield"
                + "\r\nsnippet: \tNice home.\r\n" + Label, r.ToLongString());
            // HrefKey follows the link: equal for identical inputs, different for another link.
            Assert.Equal(r.HrefKey, Listing().HrefKey);
            Assert.NotEqual(r.HrefKey, new GoogleResult("http://www.site.com/homes/elm-st", "", "", "").HrefKey);
        }
    }
}
