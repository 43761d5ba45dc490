/*
 * Loads a ped variation file with the definitions and audio values next to the executable, prints
 * its components, props and selection sets, changes one component, adds a selection set, and saves
 * the result to a separate file.
 */
using System;
using System.IO;
using LORVIVIO.Metadata.Characters;
using LORVIVIO.Metadata.Model;
using LORVIVIO.Metadata.Parser;

namespace PedVariationExample
{
    /// <summary>
    /// Loads a ped variation file with its definitions and audio values, prints what it holds,
    /// changes a value, adds a selection set and saves the result to a new file.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // The first argument overrides the input file and the second overrides the output
            // file. Without them the sample paths are used.
            string pedFile = args.Length > 0 ? args[0] : Path.Combine(folder, "data", "mp_m_sample.xml");
            string savedFile = args.Length > 1 ? args[1] : Path.Combine(folder, "mp_m_sample_edited.xml");

            StructureDictionary dictionary = new StructureDictionary();
            // The dictionary must hold every .psc definition before any file is parsed against it.
            dictionary.Load(Directory.GetFiles(Path.Combine(folder, "definitions"), "*.psc"));
            // The audio values are loaded first because the ped file is given them when it is
            // built.
            MetaFile audioValues = new MetaFile(Path.Combine(folder, "data", "audio_values.xml"), dictionary);
            PedVariationMetaFile ped = new PedVariationMetaFile(pedFile, dictionary["CPedVariationInfo"], dictionary, audioValues);
            Console.WriteLine("Loaded " + pedFile);

            foreach (IComponentVariation variation in ped.PedVariation.ComponentVariations)
            {
                // The cast expects the concrete component type, so any other implementation would
                // throw here.
                PedComponentVariation component = (PedComponentVariation)variation;
                Console.WriteLine("  {0}: textures {1}, cloth {2}, prop mask {3}, audio {4}/{5} of [{6}], inclusion set {7}",
                    component.Name, component.TextureVariations.Length, component.HasCloth, component.PropMask,
                    component.FirstAudioIdentifier, component.SecondAudioIdentifier, string.Join(" ", component.ValidAudioValues), component.InclusionSet);
            }

            foreach (IPropVariation variation in ped.PedVariation.PropVariations)
            {
                PedPropVariation prop = (PedPropVariation)variation;
                Console.WriteLine("  {0}: textures {1}, stickyness {2}, alpha {3}, decal {4}, cutout {5}",
                    prop.Name, prop.TextureVariations.Length, prop.Stickyness, prop.Prop.HasAlpha, prop.Prop.HasDecal, prop.Prop.HasCutout);
            }

            foreach (SelectionSet set in ped.SelectionSets.Sets)
            {
                // Index 0 is passed to both getters.
                Console.WriteLine("  selection set {0}: head drawable {1}, texture {2}", set.Name, set.GetDrawableId(0), set.GetTextureId(0));
            }

            // This takes the second component variation and throws if there are fewer than two.
            PedComponentVariation hair = (PedComponentVariation)ped.PedVariation.ComponentVariations[1];
            hair.SetHasClothFlag(false);
            // Texture variation 0 must exist. The change is then printed back to show it took
            // effect.
            hair.TextureVariations[0].SetDistribution(100);
            Console.WriteLine("Changed {0}: cloth {1}, texture 0 distribution {2}", hair.Name, hair.HasCloth, hair.TextureVariations[0].Distribution);

            SelectionSet added = ped.SelectionSets.AddSelectionSet("formal");
            // The new set gets drawable 0 at index 0.
            added.SetDrawableId(0, 0);
            Console.WriteLine("Added selection set {0}", added.Name);

            // The edits go to savedFile, and the input file is never written.
            ped.Serialise(savedFile);
            Console.WriteLine("Saved " + savedFile);
        }
    }
}
