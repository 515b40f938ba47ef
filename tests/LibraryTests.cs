/*
 * Tests that need no database. They cover key=value start-argument parsing through a subclass of
 * BelriniaStartArgs, VersionInfo parsing in its full and short forms, saving to and loading from
 * XML files, escaped XML from RalletixRequest, and waiting on a delayed action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ELRINEX;
using Obbelix.Helpers;
using PlatformTools;
using Xunit;

namespace Obbelix.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// This subclass only exposes the indexer, SafeGetInt and SafeGetBool of BelriniaStartArgs
        /// so the tests can call them.
        /// </summary>
        private sealed class Args : BelriniaStartArgs
        {
            public Args(string[] a) : base(a) { }
            public string Get(string key) { return this[key]; }
            public int? Int(string key) { return SafeGetInt(key); }
            public bool Bool(string key) { return SafeGetBool(key); }
        }

        [Fact]
        public void StartArgs_ParsesKeyValuePairs()
        {
            // A later "port=15" replaces "port=5432". " a=b=c " is trimmed and its value ends at
            // the second '='. A bare "flag" reads as true, and a missing key reads as false. "n=x"
            // is not a number, so Int returns null.
            var args = new Args(new[] { "port=5432", " a=b=c ", "flag", "off=False", "port=15", "", "n=x" });
            Assert.Equal(15, args.Int("port"));
            Assert.Equal("b", args.Get("a"));
            Assert.True(args.Bool("flag"));
            Assert.False(args.Bool("off"));
            Assert.False(args.Bool("missing"));
            Assert.Null(args.Int("n"));
            Assert.Throws<ArgumentNullException>(() => new Args(null));
        }

        [Fact]
        public void VersionInfo_ParsesFullAndLegacyForms()
        {
            // Leading zeros are dropped from all five fields. The "_V7" form fills only Software,
            // input without a readable number gives null, and a first constructor argument of 0 is
            // out of range.
            var v = VersionInfo.Parse("fw 012-03.004-05.06");
            Assert.Equal(new[] { 12, 3, 4, 5, 6 }, new[] { v.Product, v.Hardware, v.Software, v.Revision, v.Modification });
            Assert.Equal(7, VersionInfo.Parse("dev_V7").Software);
            Assert.Null(VersionInfo.Parse("dev_Vx"));
            Assert.Null(VersionInfo.Parse("1234"));
            Assert.Throws<ArgumentOutOfRangeException>(() => new VersionInfo(0, 1, 1));
        }

        public class Stored
        {
            [XmlAttribute] public int Number;
            [XmlElement] public string Name;
            [XmlArray] public List<string> Items = new List<string>();
            [XmlArray] public string[] Slots = { "x", "y", "z" };
        }

        [Fact]
        public void XmlStorage_RoundTripsThroughFile()
        {
            var file = Path.GetTempFileName();
            try
            {
                // Slots replaces its {"x","y","z"} default with an array that has an empty middle
                // item. After loading, it must hold exactly the saved three items, and the
                // Cyrillic Name must come back unchanged.
                var saved = new Stored { Number = 7, Name = "Узел", Items = { "a", "b" }, Slots = new[] { "a", "", "c" } };
                Assert.True(saved.SaveToXmlFile(file));
                var loaded = new Stored();
                Assert.NotNull(loaded.LoadFromXmlFile(file));
                Assert.Equal(7, loaded.Number);
                Assert.Equal("Узел", loaded.Name);
                Assert.Equal(new[] { "a", "b" }, loaded.Items);
                Assert.Equal(new[] { "a", "", "c" }, loaded.Slots);
                Assert.Null(new Stored().LoadFromXmlFile(file + ".none"));
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void RalletixRequest_FormatsEscapedXml()
        {
            var r = new RalletixRequest { Consumer = "A&B \"C\"", DtDate = new DateTime(2024, 1, 2, 3, 4, 5), NPok = 2 };
            var xml = r.toStringXML();
            // The ampersand and quotes are escaped inside the attribute, and DtDate is written as
            // dd.MM.yyyy HH:mm:ss.
            Assert.Contains("Consumer=\"A&amp;B &quot;C&quot;\"", xml);
            Assert.Contains("DtDate=\"02.01.2024 03:04:05\"", xml);
            Assert.Contains("<root>", xml);
        }

        [Fact]
        public void DelayExecute_JoinWaitsForTheDelayedAction()
        {
            // Joined at once, before the task body has begun
            bool done = false;
            // The delay is 200 ms; Join must block until the action has run, so done is already
            // true when the assertion runs.
            Obbelix.Helpers.Windows.UiBackgroundProcess.DelayExecute(null, () => done = true, 200).Join();
            Assert.True(done);
        }
    }
}
