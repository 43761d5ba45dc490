/*
 * Tests that a MetaFile read against structure definitions from a .psc file exposes each member
 * kind with the right value, keeps defaults for members the XML leaves out, sizes fixed arrays
 * from the definition, and writes XML back that matches the source. LoadDefinitions builds a new
 * StructureDictionary on each call, so no dictionary is shared between tests.
 */
using System;
using System.IO;
using System.Xml.Linq;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Parser;
using Xunit;

namespace ContentStar.Tests
{
    public class MetaFileTests
    {
        /// <summary>
        /// Data paths hang off the test assembly's base directory, so the data folder has to be
        /// copied next to the built tests.
        /// </summary>
        private static readonly string DataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "metadata");

        private static StructureDictionary LoadDefinitions()
        {
            StructureDictionary dictionary = new StructureDictionary();
            dictionary.Load(Path.Combine(DataFolder, "Sample.psc"));
            return dictionary;
        }

        [Fact]
        public void EveryMemberKindIsReadAndWrittenBack()
        {
            string source = Path.Combine(DataFolder, "Sample.xml");
            MetaFile file = new MetaFile(source, LoadDefinitions());
            StructureTunable root = file.Members;

            // The definition key uses "::" while the XML element for the same type is written
            // Test__Sample.
            Assert.Equal("Test::Sample", file.Definition.DataType);
            Assert.True((root["flag"] as BoolTunable).Value);
            Assert.Equal(200, (root["small"] as U8Tunable).Value);
            Assert.Equal(60000, (root["medium"] as U16Tunable).Value);
            // 4000000000 is above the int range, so the u suffix makes it a uint to match the U32
            // value.
            Assert.Equal(4000000000u, (root["large"] as U32Tunable).Value);
            Assert.Equal(-5, (root["signed"] as S32Tunable).Value);
            Assert.Equal(0.25f, (root["ratio"] as FloatTunable).Value);
            Assert.Equal("hello", (root["label"] as StringTunable).Value);
            Assert.Equal(5, (root["kind"] as EnumTunable).Value);
            // A bitset value is the names of its set flags joined by spaces.
            Assert.Equal("KIND_SOME KIND_MORE", (root["bits"] as BitsetTunable).Value);
            Assert.Equal("first", ((root["child"] as StructureTunable)["name"] as StringTunable).Value);
            StructureTunable item = (root["children"] as ArrayTunable)[0] as StructureTunable;
            Assert.Equal("Test::Child", item.Name);
            Assert.Equal(2, (item["count"] as S32Tunable).Value);
            Assert.Equal(3, (root["ids"] as ArrayTunable).Length);
            Assert.Equal("third", (((root["link"] as PointerTunable).Value as StructureTunable)["name"] as StringTunable).Value);
            Assert.Equal("scoped", (root["scope::note"] as StringTunable).Value);

            string written = Path.GetTempFileName();
            file.Serialise(written);
            // Loading both files through XDocument and comparing their ToString output ignores
            // whitespace and layout differences, so only elements, attributes and values must
            // match.
            Assert.Equal(XDocument.Load(source).ToString(), XDocument.Load(written).ToString());
        }

        [Fact]
        public void MissingMembersKeepTheirDefaults()
        {
            string source = Path.GetTempFileName();
            // Only label is given, plus an element the definition lacks; reading must not fail on
            // it.
            File.WriteAllText(source, "<Test__Sample><label>only</label><unknown value=\"1\" /></Test__Sample>");
            StructureTunable root = new MetaFile(source, LoadDefinitions()).Members;

            Assert.Equal("only", (root["label"] as StringTunable).Value);
            Assert.False((root["flag"] as BoolTunable).Value);
            Assert.Equal(0, (root["signed"] as S32Tunable).Value);
            // The enum default is checked by its name through ValueAsString rather than by number.
            Assert.Equal("KIND_NONE", (root["kind"] as EnumTunable).ValueAsString);
            Assert.Equal(string.Empty, (root["bits"] as BitsetTunable).Value);
            Assert.Equal(0, (root["children"] as ArrayTunable).Length);
            Assert.Null((root["link"] as PointerTunable).Value);
            // 14 is the number of members checked in the first test, so the unknown element added
            // no member.
            Assert.Equal(14, root.Count);
        }

        [Fact]
        public void AFixedArrayIsCreatedWithItsSize()
        {
            Structure sample = LoadDefinitions()["Test::Sample"];
            // The tunable is built straight from the definition, with no file, to show the size a
            // fixed array gets on creation.
            StructureTunable root = new StructureTunable(new StructMember(sample, sample), null);

            ArrayTunable ids = root["ids"] as ArrayTunable;
            Assert.Equal(3, ids.Length);
            Assert.All(ids, id => Assert.Equal(0, (id as U8Tunable).Value));

            string source = Path.GetTempFileName();
            // The file supplies one of three items: item 0 reads 7, items 1 and 2 keep 0 and the
            // length stays 3.
            File.WriteAllText(source, "<Test__Sample><ids><Item value=\"7\" /></ids></Test__Sample>");
            ArrayTunable read = new MetaFile(source, LoadDefinitions()).Members["ids"] as ArrayTunable;
            Assert.Equal(3, read.Length);
            Assert.Equal(7, (read[0] as U8Tunable).Value);
            Assert.Equal(0, (read[2] as U8Tunable).Value);
        }

        [Fact]
        public void ARootWithoutDefinitionThrows()
        {
            string source = Path.GetTempFileName();
            File.WriteAllText(source, "<Unknown__Root />");

            // The root element name has no matching definition, so the MetaFile constructor throws
            // ParserException.
            Assert.Throws<ParserException>(() => new MetaFile(source, LoadDefinitions()));
        }
    }
}
