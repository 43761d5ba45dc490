/*
 * Tests PedVariationMetaFile, which builds a ped model of components, their variations, props and
 * selection sets from a CPedVariationInfo MetaFile, and writes edits to that model into the
 * underlying tunables. The constructor loads every .psc under definitions and reads
 * audio_values.xml once; Load passes both to each file it opens. xUnit creates a new instance for
 * each test, so the dictionary one test changes is not seen by the others. The helpers reach model
 * objects and tunables by position and cast them, so a wrong index or element type fails with a
 * cast or index exception.
 */
using System;
using System.IO;
using System.Linq;
using LORVIVIO.Metadata.Characters;
using LORVIVIO.Metadata.Data;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Parser;
using Xunit;

namespace ContentStar.Tests
{
    public class PedVariationTests
    {
        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string SampleFile = Path.Combine(Folder, "data", "ped", "mp_m_sample.xml");
        private readonly StructureDictionary m_dictionary = new StructureDictionary();
        private readonly MetaFile m_audioValues;

        public PedVariationTests()
        {
            m_dictionary.Load(Directory.GetFiles(Path.Combine(Folder, "definitions"), "*.psc"));
            m_audioValues = new MetaFile(Path.Combine(Folder, "data", "ped", "audio_values.xml"), m_dictionary);
        }

        private PedVariationMetaFile Load(string filename)
        {
            // The CPedVariationInfo structure from the dictionary is given as the root definition
            // for the file.
            return new PedVariationMetaFile(filename, m_dictionary["CPedVariationInfo"], m_dictionary, m_audioValues);
        }

        private static PedComponentVariation Component(PedVariationMetaFile file, int index)
        {
            return (PedComponentVariation)file.PedVariation.ComponentVariations[index];
        }

        private static PropTextureVariation PropTexture(PedVariationMetaFile file, int prop, int texture)
        {
            return (PropTextureVariation)((PedPropVariation)file.PedVariation.PropVariations[prop]).TextureVariations[texture];
        }

        private static StructureTunable Item(StructureTunable parent, string array, int index)
        {
            return (StructureTunable)((ArrayTunable)parent[array])[index];
        }

        [Fact]
        public void LoadBuildsComponentsVariationsAndProps()
        {
            PedVariation ped = Load(SampleFile).PedVariation;

            Assert.Equal(new[] { "Head", "Hair", "Lowr", "Feet" }, ped.Components.Select(c => c.Name));
            // Component indices are sparse (0, 2, 4, 6), so a component's position in Components
            // is not its Index.
            Assert.Equal(new[] { 0, 2, 4, 6 }, ped.Components.Select(c => c.Index));
            // Variations are flattened across components in component order; Hair contributes two,
            // which puts Feet_000 at position 4.
            Assert.Equal(new[] { "Head_000", "Hair_000", "Hair_001", "Lowr_000", "Feet_000" }, ped.ComponentVariations.Select(v => ((IVariation)v).Name));
            PedComponentVariation hair = (PedComponentVariation)ped.ComponentVariations[2];
            Assert.Equal(new[] { 200, 55 }, hair.TextureVariations.Select(t => t.Distribution));
            // 17 has bits 0 and 4 set; ComponentEditsReachTheTunables sets bit 1 on top of it.
            Assert.Equal(17, hair.PropMask);
            Assert.True(((PedComponentVariation)ped.ComponentVariations[1]).HasCloth);
            Assert.Equal(new[] { "AUDIO_NONE", "AUDIO_BOOTS", "AUDIO_HEELS", "AUDIO_TRAINERS" }, ((PedComponentVariation)ped.ComponentVariations[4]).ValidAudioValues);

            Assert.Equal(new[] { "ANCHOR_HEAD_000", "ANCHOR_HEAD_001", "ANCHOR_EYES_000" }, ped.PropVariations.Select(v => ((IVariation)v).Name));
            Assert.Equal(2, ((PedPropVariation)ped.PropVariations[1]).TextureVariations.Length);
        }

        [Fact]
        public void ACopyOfTheMetaFileGivesTheSameModel()
        {
            // This constructor wraps an already loaded MetaFile, and the filename and model come
            // from it.
            PedVariationMetaFile copy = new PedVariationMetaFile(new MetaFile(SampleFile, m_dictionary), m_dictionary, m_audioValues);

            Assert.Equal(SampleFile, copy.Filename);
            Assert.Equal(Load(SampleFile).PedVariation.ComponentVariations.Select(v => ((IVariation)v).Name), copy.PedVariation.ComponentVariations.Select(v => ((IVariation)v).Name));
            Assert.Equal(3, copy.PedVariation.PropVariations.Length);
            Assert.Equal("casual", copy.SelectionSets.Sets.Single().Name);
        }

        [Fact]
        public void PropFlagsComeFromTheirBitsInPropInfo()
        {
            IProp[] props = Load(SampleFile).PedVariation.Props;

            // Each flag comes from its own bit in propInfo, so the three props give three
            // different patterns.
            Assert.Equal(new[] { false, true, false }, props.Select(p => p.HasAlpha));
            Assert.Equal(new[] { false, false, true }, props.Select(p => p.HasDecal));
            Assert.Equal(new[] { true, false, false }, props.Select(p => p.HasCutout));
            // The first two props share anchor 0 and the third has anchor 1, matching the
            // ANCHOR_HEAD and ANCHOR_EYES names.
            Assert.Equal(new[] { 0, 0, 1 }, props.Select(p => p.AnchorIndex));
        }

        [Fact]
        public void AudioIdsOutsideTheValidListFallBackToTheDefault()
        {
            PedComponentVariation feet = Component(Load(SampleFile), 4);

            Assert.Equal("AUDIO_BOOTS", feet.FirstAudioIdentifier);
            // The file gives AUDIO_DENIM here, which is not in the valid list, so AUDIO_NONE, the
            // first entry of that list, is reported instead.
            Assert.Equal("AUDIO_NONE", feet.SecondAudioIdentifier);

            // Without the audio ids enumeration nothing is checked and the file's ids stay
            m_dictionary.Enumerations.Remove("workbench::PedVariation::AudioIds");
            // Loading again after the removal builds a new model from the changed dictionary.
            PedComponentVariation feetWithoutAudioIds = Component(Load(SampleFile), 4);
            Assert.Null(feetWithoutAudioIds.ValidAudioValues);
            Assert.Equal("AUDIO_DENIM", feetWithoutAudioIds.SecondAudioIdentifier);
        }

        [Fact]
        public void HexadecimalInclusionAndExclusionSetsAreRead()
        {
            PedVariationMetaFile file = Load(SampleFile);

            // The XML holds these sets as hexadecimal text; the model exposes them as uint.
            Assert.Equal(16u, Component(file, 1).InclusionSet);
            Assert.Equal(31u, Component(file, 2).ExclusionSet);
            PropTextureVariation texture = PropTexture(file, 1, 1);
            Assert.Equal(3u, texture.InclusionSet);
            Assert.Equal(4u, texture.ExclusionSet);
        }

        [Fact]
        public void ComponentEditsReachTheTunables()
        {
            PedVariationMetaFile file = Load(SampleFile);
            PedComponentVariation hair = Component(file, 2);
            // compInfos are in the same order as the flattened variations, so entry 2 belongs to
            // Hair_001.
            StructureTunable info = Item(file.FileRootTunable, "compInfos", 2);

            hair.SetInclusionIdentifier(7);
            hair.SetExclusionSet(3);
            hair.SetFirstAudioIdentifier("AUDIO_LEATHER");
            hair.SetHasClothFlag(true);
            hair.SetPropMaskFlag(1, true);
            hair.SetUserExpressionIdentifier(0.5f, 3);
            hair.SetFlag(2, true);
            hair.SetNewFlag(1, true);
            hair.TextureVariations[1].SetTextureIdentifier(4);

            Assert.Equal(7, (info["pedXml_inclusionID"] as U8Tunable).Value);
            Assert.Equal("3", (info["exclusions"] as BitsetTunable).Value);
            Assert.Equal("AUDIO_LEATHER", (info["pedXml_audioID"] as StringTunable).Value);
            Assert.Equal(0.5f, ((info["pedXml_expressionMods"] as ArrayTunable)[3] as FloatTunable).Value);
            // SetFlag(2, true) sets bit 2, giving 4; SetNewFlag(1, true) sets bit 1 in the
            // separate flags member, giving 2.
            Assert.Equal(4, (info["pedXml_flags"] as U16Tunable).Value);
            Assert.Equal(2u, (info["flags"] as U32Tunable).Value);
            // Hair is entry 1 of aComponentData3 (Head is 0), and drawable 1 of it is Hair_001.
            StructureTunable drawable = Item(Item(file.FileRootTunable, "aComponentData3", 1), "aDrawblData3", 1);
            Assert.True(((drawable["clothData"] as StructureTunable)["ownsCloth"] as BoolTunable).Value);
            // The prop mask was 17; setting bit 1 gives 17 | 2 = 19.
            Assert.Equal(19, (drawable["propMask"] as U8Tunable).Value);
            Assert.Equal(4, (Item(drawable, "aTexData", 1)["texId"] as U8Tunable).Value);
        }

        [Fact]
        public void PropEditsReachTheTunables()
        {
            PedVariationMetaFile file = Load(SampleFile);
            PedPropVariation prop = (PedPropVariation)file.PedVariation.PropVariations[1];
            // aPropMetaData entries follow PropVariations, so entry 1 belongs to the prop being
            // edited.
            StructureTunable metaData = Item((StructureTunable)file.FileRootTunable["propInfo"], "aPropMetaData", 1);

            prop.SetFlag(0, true);
            // SetNewFlags writes the whole value (6), unlike SetFlag, which changes one bit.
            prop.SetNewFlags(6);
            prop.SetStickyness(5);
            prop.SetUserExpressionIdentifier(1.5f, 0);
            ((PropTextureVariation)prop.TextureVariations[1]).SetExclusionIdentifier(9);
            prop.TextureVariations[1].SetDistribution(10);

            Assert.Equal(1, (metaData["flags"] as U16Tunable).Value);
            Assert.Equal(6u, (metaData["propFlags"] as U32Tunable).Value);
            Assert.Equal(5, (metaData["stickyness"] as U8Tunable).Value);
            Assert.Equal(1.5f, ((metaData["expressionMods"] as ArrayTunable)[0] as FloatTunable).Value);
            // Undo restores the whole array
            Single[] restored = (Single[])prop.Expressions.Clone();
            restored[0] = 0.0f;
            restored[3] = 2.5f;
            typeof(PedPropVariation).GetProperty("Expressions").SetValue(prop, restored);
            // Index 0 goes back to 0 and index 3 becomes 2.5, showing the setter writes every
            // element, not just the one edited.
            Assert.Equal(0.0f, ((metaData["expressionMods"] as ArrayTunable)[0] as FloatTunable).Value);
            Assert.Equal(2.5f, ((metaData["expressionMods"] as ArrayTunable)[3] as FloatTunable).Value);
            StructureTunable texture = Item(metaData, "texData", 1);
            Assert.Equal(9, (texture["exclusionId"] as U8Tunable).Value);
            Assert.Equal(10, (texture["distribution"] as U8Tunable).Value);
        }

        [Fact]
        public void SelectionSetsAreAddedSetAndRemoved()
        {
            PedVariationMetaFile file = Load(SampleFile);
            ArrayTunable sets = (ArrayTunable)file.FileRootTunable["aSelectionSets"];

            SelectionSet added = file.SelectionSets.AddSelectionSet("formal");
            // Adding a set appends a tunable, taking the array from one entry to two.
            Assert.Equal(2, sets.Length);
            // A prop texture id that was never set reads as 255.
            Assert.Equal(255, added.GetPropTextureId(5));
            added.SetTextureId(3, 2);
            added.SetAnchorId(0, 1);
            // SetTextureId(3, 2) wrote compTexId[3] of the new set's tunable, which sits at index
            // 1.
            Assert.Equal(2, ((Item(file.FileRootTunable, "aSelectionSets", 1)["compTexId"] as ArrayTunable)[3] as U8Tunable).Value);
            Assert.Equal(1, added.GetAnchorId(0));

            file.SelectionSets.RemoveSelectionSet(0);
            Assert.Equal("formal", file.SelectionSets.Sets.Single().Name);
            // Removing index 0 drops "casual" from the tunable array too, so "formal" moves to
            // index 0.
            Assert.Equal("formal", (Item(file.FileRootTunable, "aSelectionSets", 0)["name"] as StringTunable).Value);
        }

        [Fact]
        public void SavedEditsAreReadBack()
        {
            PedVariationMetaFile file = Load(SampleFile);
            Component(file, 3).SetSecondAudioIdentifier("AUDIO_DENIM");
            file.SelectionSets.AddSelectionSet("formal").SetPropDrawableId(0, 3);
            PropTextureVariation texture = PropTexture(file, 1, 1);
            texture.SetInclusionSet(0x11);
            texture.SetExclusionSet(0x22);
            // A new GUID folder that does not exist yet, so the save must also create the folder
            // for the round trip to pass.
            string saved = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "saved.xml");

            file.Serialise(saved);
            PedVariationMetaFile read = Load(saved);

            Assert.Equal("AUDIO_DENIM", Component(read, 3).SecondAudioIdentifier);
            Assert.Equal(3, read.SelectionSets.Sets.Last().GetPropDrawableId(0));
            PropTextureVariation readTexture = PropTexture(read, 1, 1);
            Assert.Equal(0x11u, readTexture.InclusionSet);
            Assert.Equal(0x22u, readTexture.ExclusionSet);
            // Saving and reading back keeps all five component variations.
            Assert.Equal(5, read.PedVariation.ComponentVariations.Length);
        }

        [Fact]
        public void ANumAvailPropsThatDoesNotMatchTheAnchorsThrows()
        {
            string file = Path.GetTempFileName();
            // numAvailProps is changed from 3 to 4, which no longer matches the three props built
            // from the anchors.
            File.WriteAllText(file, File.ReadAllText(SampleFile).Replace("<numAvailProps value=\"3\" />", "<numAvailProps value=\"4\" />"));

            Assert.Throws<ParserException>(() => Load(file));
        }
    }
}
