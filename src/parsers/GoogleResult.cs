/*
 * Turns one search result entry into cleaned text plus a listing number, street number, address
 * and state, and collects results keyed by a listing hash. The GoogleResult constructor does
 * everything in one pass. It cleans the inputs, tries a fixed list of patterns for the listing
 * number, reads the rest from the title and fills gaps from the cite, link and snippet. It builds
 * Key last, and only when enough is known. GoogleResults stores one result per Key, and the first
 * one added wins.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using SelnoNia.Util;

namespace SelnoNia.parsers
{
    public class GoogleResults : Dictionary<string, GoogleResult>
    {
        public GoogleResults() { }

        /// <summary>
        /// Copies the entries, but the GoogleResult objects are shared with the source rather than
        /// cloned.
        /// </summary>
        public GoogleResults(GoogleResults googleResults)
        {
            foreach(var kv in googleResults)
            {
                Add(kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// Ignores a result whose Key is already present. A result without a Key has a null key,
        /// and the dictionary lookup throws ArgumentNullException for it.
        /// </summary>
        public void Add(GoogleResult result)
        {                
            if (ContainsKey(result.Key) == false)
                Add(result.Key, result);
        }

        /// <summary>
        /// Throws ArgumentException on an existing key, unlike Add(GoogleResult), which checks
        /// first.
        /// </summary>
        new public void Add(string key, GoogleResult result)
        {
            base.Add(key, result);
        }

        /// <summary>
        /// Looks up the result's Key, so it tells whether that listing is stored, not whether this
        /// object is.
        /// </summary>
        internal bool ContainsKey(GoogleResult result)
        {
            string key = result.getKey();
            return this.ContainsKey(key);
        }
    }

    /// <summary>
    /// Mlsid, State, Addressnumber, Address and Key stay null when nothing matches, except that the
    /// Address fallback leaves an empty string.
    /// </summary>
    public class GoogleResult
    {
        public string Domain
        {
            get { return _domain; }
            set { _domain = value; }
        }

        public string State
        {
            get { return _state; }
            set { _state = value; }
        }

        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        public string Addressnumber
        {
            get { return _addressnumber; }
            set { _addressnumber = value; }
        }

        public string Key
        {
            get { return _key; }
            set { _key = value; }
        }

        public string Mlsid
        {
            get { return _mlsid; }
            set { _mlsid = value; }
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string Cite
        {
            get { return _cite; }
            set { _cite = value; }
        }

        public string Snip
        {
            get { return _snip; }
            set { _snip = value; }
        }

        public string Href
        {
            get { return _href; }
            set { _href = value; }
        }

        #region variables
        private string _href;
        private string _title;
        private string _cite;
        private string _snip;
        private string _mlsid;
        private string _key;
        private string _addressnumber;
        private string _address;
        private string _state;
        private string _domain;
        #endregion

        public GoogleResult(string href, string title, string cite, string snip)
        {
            Href = href.Replace("/url?q=", "").Split(new string[] { "&amp;" }, StringSplitOptions.None)[0];            
            // '<b>...</b>' is removed before the bare tags so that bolded ellipses vanish instead
            // of leaving '...' behind.
            Title = title.Replace("<b>...</b>", "").Replace("<b>", "").Replace("</b>", "");
            Cite = cite.Replace("<b>...</b>", "").Replace("<b>", "").Replace("</b>", "");
            Snip = snip.Replace("<b>...</b>", "").Replace("<b>", "").Replace("</b>", "");
            Uri uriResult;
            Uri.TryCreate(Href, UriKind.Absolute, out uriResult);
            // A link that is not absolute, such as 'www.a.com/p', leaves Domain empty.
            Domain = uriResult != null ? uriResult.Host : "";

            // Changes only the local raw cite, which still has its bold tags. '.html' and '.aspx'
            // are removed before '.htm' and '.asp' so no 'l' or 'x' is left, which lets
            // '.../12345678.html' end in '12345678' for the end-anchored checks below.
            cite = cite.Replace(".html", "").Replace(".htm", "").Replace(".aspx", "").Replace(".asp", "").Replace(".php", "").Trim();

            // Group 1 holds up to two letters followed by 5 to 11 digits or hyphens, such as
            // 'AB12345'.
            string _mls = @"([A-Za-z]{0,2}[\d-]{5,11})";
            // Whole-word matches on this list are case-sensitive, so words like 'in' or 'or' are
            // not read as states; only the '_XX_' and '-XX-' checks ignore case.
            string states = "(?:AL|AK|AS|AZ|AR|CA|CO|CT|DE|DC|FM|FL|GA|GU|HI|ID|IL|IN|IA|KS|KY|LA|ME|MH|MD|MA|MI|MN|MS|MO|MT|NE|NV|NH|NJ|NM|NY|NC|ND|MP|OH|OK|OR|PW|PA|PR|RI|SC|SD|TN|TX|UT|VT|VI|VA|WA|WV|WI|WY)";
            
            // Matches a 1 to 5 digit number, 3 to 15 non-digits, a street or unit word, an
            // optional comma, then 3 to 15 characters other than digits, commas and slashes.
            string addressPattern = @"\d{1,5}[^\d]{3,15}(APARTMENT|APT|BASEMENT|BSMT|BUILDING|BLDG|DEPARTMENT|DEPT|FLOOR|FRONT|FRNT|HANGAR|NGR|LOBBY|BBY|LOT|LOT|LOWER|LOWR|OFFICE|OFC|PENTHOUSE|PIER|PIER|REAR|REAR|ROOM|RM|SIDE|SIDE|SLIP|SLIP|SPACE|SPC|STOP|STOP|SUITE|STE|TRAILER|TRLR|UNIT|UNIT|UPPER|UPPR|ALLEY|ALLEE|ALY|ALLY|ALY|ANNEX|ANEX|ANX|ARCADE|ARC|AVENUE|AV|AVE|AVEN|BAYOO|BYU|BAYOU|BYU|BEACH|BCH|BEND|BND|BLUFF|BLF|BLUF|BLUFFS|BLFS|BOTTOM|BOT|BTM|BOTTM|BOULEVARD|BLVD|BOUL|BLVD|BOULV|BRANCH|BRANCH|BRNCH|BR|BRIDGE|BRDGE|BRG|BROOK|BRK|BROOKS|BRKS|BURG|BURGS|BGS|BYPASS|BYP|BYPA|BYPAS|BYPASS|BYPS|CAMP|CAMP|CMP|CAMP|CANYON|CANYN|CYN|CNYN|CYN|CAPE|CPE|CAUSEWAY|CSWY|CENTER|CEN|CTR|CENT|CENTR|CENTRE|CNTR|CTR|CENTERS|CTRS|CIRCLE|CIR|CIRC|CIRCL|CRCL|CIR|CRCLE|CIRCLES|CIRS|CLIFF|CLF|CLIFFS|CLFS|CLUB|CLB|COMMON|CMN|CORNER|COR|CORNERS|CORS|COURSE|CRSE|COURT|CRT|COURTS|CTS|COVE|COVES|CVS|CREEK|CRK|CRESCENT|CRECENT|CRES|CRSCNT|CRSNT|CRST|CROSSING|XING|CRSSING|CRSSNG|CROSSROAD|XRD|CURVE|CURV|DALE|DAM|DIVIDE|DIV|DVD|DRIVE|DRIV|DR|DRV|DRIVES|DRS|EST|ESTATES|ESTS|EXPRESSWAY|EXP|EXPY|EXPR|EXPRESS|EXPW|EXTENSION|EXT|EXTN|EXTNSN|EXTENSIONS|EXTENSIONS|EXTS|FALL|FALLS|FLS|FERRY|FRY|FRRY|FIELD|FLD|FIELDS|FLDS|FLAT|FLT|FLATS|FLTS|FORD|FRD|FORDS|FRDS|FOREST|FRST|FORGE|FORG|FRG|FORGES|FRGS|FORK|FRK|FORKS|FRKS|FORT|FRT|FREEWAY|FWY|FREEWY|FRWAY|FRWY|GARDEN|GDN|GARDN|GRDN|GARDENS|GDNS|GATEWAY|GTWY|GTWAY|GTWY|GLEN|GLN|GLN|GLENS|GLNS|GREEN|GRN|GREENS|GRNS|GROVE|GROV|GRV|GROVES|GRVS|HARBOR|HARB|HBR|HARBR|HARBORS|HBRS|HAVEN|HVN|HAVN|HEIGHTS|HEIGHT|HTS|HIGHWAY|HWY|HIGHWY|HIWAY|HIWY|HWAY|HILL|HILLS|HLS|HOLLOW|HLLW|HOLW|HOLLOWS|HOLW|HOLWS|INLET|INLT|ISLAND|ISLND|ISLANDS|ISS|ISLNDS|ISLE|ISLES|JUNCTION|JCT|JCTION|JCTN|JUNCTIONS|JCTNS|JCTS|KEYS|KYS|KNOLL|KNL|KNOL|KNOLLS|KNLS|LAKE|LK|LAKES|LKS|LAND|LANDING|LNDG|LNDNG|LAN|LN|LANE|LANES|LIGHT|LGT|LIGHTS|LGTS|LOAF|LOCK|LCK|LOCKS|LCKS|LODGE|LDG|LDGE|LODG|LOOP|LOOPS|MALL|MANOR|MNR|MANORS|MNRS|MANORS|MNRS|MEADOW|MDW|MEADOWS|MDWS|MEDOWS|MEWS|MILL|MILLS|MLS|MISSION|MISSN|MSSN|MOTORWAY|MTWY|MOUNT|MNT|MT|MOUNTAIN|MNTAIN|MTN|MNTN|MOUNTIN|MTIN|MOUNTAINS|MNTNS|MTNS|NECK|NCK|ORCHARD|ORCH|ORCHRD|OVAL|OVL|OVERPASS|OPAS|PARK|PRK|PARKS|PARKWAY|PKWY|PARKWY|PKWAY|PKY|PARKWAYS|PKWYS|PKWY|PASS|PASSAGE|PSGE|PATH|PATHS|PIKE|PIKES|PINE|PNE|PINES|PNES|PLACE|PLAIN|PLN|PLAINS|PLAINES|PLNS|PLAZA|PLZ|PLZA|POINT|PT|POINTS|PTS|PORT|PRT|PORTS|PRTS|PORTS|PRTS|PRTS|PRAIRIE|PRARIE|PRR|RADIAL|RAD|RADL|RADIEL|RADIAL|RAMP|RANCH|RNCH|RANCHES|RNCHS|RAPID|RPD|RAPIDS|RPDS|RPDS|REST|RST|RIDGE|RDG|RDGE|RIDGES|RDGS|RIVER|RIV|RIVR|RVR|ROAD|RD|ROADS|RDS|ROUTE|RTE|ROW|ROW|RUE|RUN|SHOAL|SHL|SHOALS|SHLS|SHORE|SHOAR|SHR|SHORES|SHRS|SKYWAY|SKWY|SPRING|SPG|SPNG|SPRNG|SPRINGS|SPGS|SPNGS|SPRNGS|SPUR|SPURS|SQUARE|SQ|SQR|SQRE|SQUARE|SQU|SQUARES|SQRS|SQS|STATION|STA|STATN|STN|STRAVENUE|STRA|STRAV|STRAVE|STRAVEN|STRAVN|STRVN|STRVNUE|STREAM|STRM|STREME|STRM|STREET|ST|STR|STRT|STREETS|STREETS|STS|SUMMIT|SMT|SUMIT|TERRACE|TER|TERR|THROUGHWAY|TRWY|TRACE|TRCE|TRACES|TRACK|TRAK|TRACKS|TRK|TRKS|TRAFFICWAY|TRFY|TRAIL|TRL|TRAILS|TRLS|TRL|TUNNEL|TUNEL|TUNL|TUNLS|TUNNELS|TURNPIKE|TPK|TPKE|TRNPK|TRPK|TURNPK|UNDERPASS|UPAS|UNION|UNIONS|UNS|VALLEY|VLY|VALLY|VLLY|VALLEYS|VLYS|VIADUCT|VDCT|VIA|VIADCT|VIA|VIEW|VIEWS|VWS|VILLAGE|VILL|VLG|VILLAG|VILLG|VILLIAGE|VILLAGES|VLGS|VILLE|VISTA|VIS|VIST|VISTA|VST|VSTA|VIS|WALK|WALKS|WALL|WAY|WY|WAYS|WELL|WELLS|WLS),?[^\d,/]{3,15}";

            // Sources are tried in a fixed order and the first match wins; if none match, Mlsid,
            // and therefore Key, stay null. The snippet is normalised first so that a label split
            // by line breaks or doubled spaces still matches, e.g. 'MLS ID #: 12345678' gives
            // '12345678'.
            if (Regex.IsMatch(Snip.Replace("<br>", "").Replace("<br/>", "").Replace("<br />", "").Replace("  ", " ").Replace("MLS. MLS", "MLS"), @"MLS.?.?ID.?.?:[^\dA-Z]{0,4}" + _mls, RegexOptions.IgnoreCase))
            {
                Mlsid = Regex.Match(Snip.Replace("<br>", "").Replace("<br/>", "").Replace("<br />", "").Replace("  ", " ").Replace("MLS. MLS", "MLS"), @"MLS.?.?ID.?.?:[^\dA-Z]{0,4}" + _mls, RegexOptions.IgnoreCase).Groups[1].Captures[0].Value;
            }
            else if (Regex.IsMatch(Title, @"MLS ?#? ?" + _mls, RegexOptions.IgnoreCase)) 
            {
                Mlsid = Regex.Match(Title, @"MLS ?#? ?" + _mls, RegexOptions.IgnoreCase).Groups[1].Captures[0].Value;  
            }            
            else if (Regex.IsMatch(Href, @"mls[^\d]?" + _mls, RegexOptions.IgnoreCase))
            {
                Mlsid = Regex.Match(Href, @"mls[^\d]?" + _mls, RegexOptions.IgnoreCase).Groups[1].Captures[0].Value;                
            }
            else if (Regex.IsMatch(cite, @"/" + _mls + "$"))
            {
                // Reads the raw cite with its extensions stripped, so only a number that ends it
                // counts, e.g. '.../12345678'; the slash form is tried before the hyphen form.
                Mlsid = Regex.Match(cite, @"/" + _mls + "$").Groups[1].Captures[0].Value;
            }
            else if (Regex.IsMatch(cite, @"-" + _mls + "$"))
            {
                Mlsid = Regex.Match(cite, @"-" + _mls + "$").Groups[1].Captures[0].Value;                
            }
            else if (Regex.IsMatch(Cite, @"mls[^\d]?" + _mls + "_", RegexOptions.IgnoreCase))
            {
                // Reads the cleaned Cite property and needs an underscore after the number.
                Mlsid = Regex.Match(Cite, @"mls[^\d]?" + _mls + "_", RegexOptions.IgnoreCase).Groups[1].Captures[0].Value;
            }
            else if (Regex.IsMatch(Href, @"/" + _mls + "$"))
            {
                // The link path checks run from a final segment, to a whole middle segment, to a
                // segment followed by a hyphen.
                Mlsid = Regex.Match(Href, @"/" + _mls + "$").Groups[1].Captures[0].Value;
            }
            else if (Regex.IsMatch(Href, @"/" + _mls + "/"))
            {
                Mlsid = Regex.Match(Href, @"/" + _mls + "/").Groups[1].Captures[0].Value;
            }            
            else if (Regex.IsMatch(Href, @"/" + _mls + "-"))
            {
                Mlsid = Regex.Match(Href, @"/" + _mls + "-").Groups[1].Captures[0].Value;
            }

            // A title that starts with digits is read as an address line. '123 Main St,
            // Springfield, IL 62701' gives Addressnumber '123', State 'IL' and Address '123 Main
            // St, Springfield'. Address is set only when a state is found in the same text.
            if (Regex.IsMatch(Title, @"^(\d{1,5})"))
            {
                Addressnumber = Regex.Match(Title, @"^(\d{1,5})").Groups[1].Captures[0].Value;
                if (Regex.IsMatch(Title, @"\b" + states + @"\b"))
                {
                    State = Regex.Match(Title, @"\b" + states + @"\b").Value;
                    Address = Regex.Split(Title, @"\b" + states + @"\b")[0].Trim().Trim(new char[] { ',' });
                }
            }
            else if (Title.Contains("|") && Regex.IsMatch(Title.Split('|')[1].Trim(), @"^(\d{1,5})"))
            {
                // Reached when the piece after the first '|' starts with digits. Title is replaced
                // by that piece, so later title lookups and output see only it.
                Title = Title.Split('|')[1].Trim();
                Addressnumber = Regex.Match(Title, @"^(\d{1,5})").Groups[1].Captures[0].Value;
                if (Regex.IsMatch(Title, @"\b" + states + @"\b"))
                {
                    State = Regex.Match(Title, @"\b" + states + @"\b").Value;
                    Address = Regex.Split(Title, @"\b" + states + @"\b")[0].Trim().Trim(new char[] { ',' });
                }
            }
            else if (Title.Contains("-") && Regex.IsMatch(Title.Split('-')[1].Trim(), @"^(\d{1,5})"))
            {
                // Split cuts at every hyphen, so only the text between the first two hyphens is
                // kept. 'Home - 12 Oak Ln - Austin, TX' leaves Title as '12 Oak Ln', without its
                // state.
                Title = Title.Split('-')[1].Trim();
                Addressnumber = Regex.Match(Title, @"^(\d{1,5})").Groups[1].Captures[0].Value;
                if (Regex.IsMatch(Title, @"\b" + states + @"\b"))
                {
                    State = Regex.Match(Title, @"\b" + states + @"\b").Value;
                    Address = Regex.Split(Title, @"\b" + states + @"\b")[0].Trim().Trim(new char[] { ',' });
                }
            }
            else if (Title.Split('-').Count() > 2)
            { 
                // Reached when the second hyphen piece does not start with digits. The third piece
                // is tried instead, the state is sought in the whole title, the address is cut
                // from the third piece, and Title is left as it was.
                string thirdPiece = Title.Split('-')[2].Trim();
                if (Regex.IsMatch(thirdPiece, @"^(\d{1,5})"))
                {
                    Addressnumber = Regex.Match(thirdPiece, @"^(\d{1,5})").Value;
                    if (Regex.IsMatch(Title, @"\b" + states + @"\b"))
                    {
                        State = Regex.Match(Title, @"\b" + states + @"\b").Value;
                        Address = Regex.Split(thirdPiece, @"\b" + states + @"\b")[0].Trim().Trim(new char[] { ',' });
                    }
                }
            }

            // Each state fallback runs only while State is still empty, in this order: a whole
            // word in Cite, '_xx_' in Cite, '-xx-' in Href, a whole word in Href, and last the
            // title, which may by now be cut down.
            if (String.IsNullOrEmpty(State) && Regex.IsMatch(Cite, @"\b" + states + @"\b"))
            {
                State = Regex.Match(Cite, @"\b" + states + @"\b").Value;
            }

            // The letters are upper-cased, so '_tx_' gives 'TX' and the key matches one built with
            // 'TX'.
            if (String.IsNullOrEmpty(State) && Regex.IsMatch(Cite, @"_" + states + @"_", RegexOptions.IgnoreCase))
            {
                State = Regex.Match(Cite, @"_" + states + @"_", RegexOptions.IgnoreCase).Value.Trim(new char[] { '_' }).ToUpperInvariant();
            }

            if (String.IsNullOrEmpty(State) && Regex.IsMatch(Href, @"-" + states + @"-", RegexOptions.IgnoreCase))
            {
                State = Regex.Match(Href, @"-" + states + @"-", RegexOptions.IgnoreCase).Value.Trim(new char[] { '-' }).ToUpperInvariant();
            }

            if (String.IsNullOrEmpty(State) && Regex.IsMatch(Href, @"\b" + states + @"\b"))
            {
                State = Regex.Match(Href, @"\b" + states + @"\b").Value;
            }

            if (String.IsNullOrEmpty(State) && Regex.IsMatch(Title, @"\b" + states + @"\b"))
            {
                State = Regex.Match(Title, @"\b" + states + @"\b").Value;
            }
            
            // The listing number is removed first so its digits are not taken as the street
            // number. '/Lot-45-Oak-Rd-1234567' with Mlsid '1234567' matches '/Lot-45-', which the
            // trims and the Lot- removal reduce to '45'.
            if (!String.IsNullOrEmpty(Mlsid) && String.IsNullOrEmpty(Addressnumber))
            {
                if (Regex.IsMatch(Href.Replace(Mlsid, ""), @"/(Lot-)?\d{1,5}-"))
                {
                    Addressnumber = Regex.Match(Href.Replace(Mlsid, ""), @"/(Lot-)?\d{1,5}-").Value.Trim(new char[] { '-' }).Trim(new char[] { '/' });
                    if (Addressnumber.StartsWith("Lot-")) Addressnumber = Addressnumber.Replace("Lot-", "");
                }
            }
            // The link, title, snippet and cite are tried in turn. A failed Match gives an empty
            // string, so Address ends up empty rather than null.
            if (!String.IsNullOrEmpty(Mlsid) && !String.IsNullOrEmpty(State) && String.IsNullOrEmpty(Address))
            {
                Address = Regex.Match(Href.Replace(Mlsid, ""), addressPattern, RegexOptions.IgnoreCase).Value;

                if (String.IsNullOrEmpty(Address)) Address = Regex.Match(Title.Replace(Mlsid, ""), addressPattern, RegexOptions.IgnoreCase).Value;

                if (String.IsNullOrEmpty(Address)) Address = Regex.Match(Snip.Replace(Mlsid, ""), addressPattern, RegexOptions.IgnoreCase).Value;

                if  (String.IsNullOrEmpty(Address))   Address = Regex.Match(Cite.Replace(Mlsid, ""), addressPattern, RegexOptions.IgnoreCase).Value;
            
                // Trims edge hyphens, then edge slashes, and turns the remaining hyphens into
                // spaces, so '123-Oak-Rd-Austin' becomes '123 Oak Rd Austin'.
                Address = Address.Trim(new char[] { '-' }).Trim(new char[] { '/' }).Replace("-", " ");
            }

            // The two numbers must differ, so one number captured as both does not make a key;
            // otherwise Key stays null.
            if (!String.IsNullOrEmpty(State) && !String.IsNullOrEmpty(Mlsid) && !String.IsNullOrEmpty(Addressnumber) && Mlsid != Addressnumber)
            {
                // Hyphens are removed from the stored Mlsid as well, so '123-4567' and '1234567'
                // hash alike. Domain and Address are not in the hashed text, e.g.
                // 'TX_1234567_123', so one listing found on two sites gets the same key.
                Mlsid = Mlsid.Replace("-", "");
                Key = (StatUtil.GetHashCodeInt64(State + "_" + Mlsid + "_" + Addressnumber).ToString());
            }
        }
        

        internal string getKey()
        {
            return this.Key;
        }

        public override string ToString()
        {
            return Domain.Replace("http://www.", "") + ", mls: " + Mlsid + ", state: " + State + ", address num: " + Addressnumber + ", \r\naddress: " + Address;
        }

        /// <summary>
        /// The snippet's '&lt;br&gt;' and '&lt;br/&gt;' tags become line breaks, and any other tags
        /// stay.
        /// </summary>
        public string ToLongString()
        {
            return "key: \t" + Key + ", \tmls: \t" + Mlsid + ", \tstate: \t" + State + ", \taddress num: \t" + Addressnumber + "\r\naddress: \t" + Address + "\r\nsnippet: \t" + Snip.Replace("<br/>", "\r\n").Replace("<br>", "\r\n");
        }

        /// <summary>
        /// Recomputed on every read from the cleaned link; it marks one page, where Key marks one
        /// listing.
        /// </summary>
        public Int64 HrefKey
        {
            get { return StatUtil.GetHashCodeInt64(Href); }            
        }
    }
}
