namespace LORVIVIO.Metadata.Characters
{
    using System.Collections.Generic;
    using System.Linq;
    using LORVIVIO.Base.Editor;
    using LORVIVIO.Metadata.Data;
    using LORVIVIO.Metadata.Parser;

    /// <summary>
    /// The ped variation class that holds all the component and props for a ped
    /// </summary>
    public class PedVariation : HierarchicalModelBase, ICreatureVariation
    {
        /// <summary>
        /// The different component names
        /// </summary>
        private static List<string> ComponentNames = new List<string>()
        {
            "Head",
            "Berd",
            "Hair",
            "Uppr",
            "Lowr",
            "Hand",
            "Feet",
            "Teef",
            "Accs",
            "Task",
            "Decl",
            "Jbib"
        };

        /// <summary>
        /// The different attachment point names
        /// </summary>
        private static List<string> AttachmentPoints = new List<string>()
        {
            "p_head",
            "p_eyes",
            "p_ears",
            "p_mouth",
            "p_lhand",
            "p_rhand",
            "p_lwrist",
            "p_rwrist",
            "p_hip",
            "p_lfoot",
            "p_rfoot",
            "ph_lhand" ,
            "ph_rhand"
        };

        /// <summary>
        /// The name of the node that holds the list of available components
        /// </summary>
        private static string AVAILABLE_COMPONENT_NODE = "availComp";

        /// <summary>
        /// The name of the node that holds the list of component data
        /// </summary>
        private static string COMPONENT_DATA_NODE = "aComponentData3";

        /// <summary>
        /// The name of the node that holds the list of drawable data
        /// </summary>
        private static string DRAWABLE_DATA_NODE = "aDrawblData3";

        /// <summary>
        /// The name of the node that holds the list of component infos
        /// </summary>
        private static string COMPONENT_INFOS_NODE = "compInfos";

        /// <summary>
        /// The name of the node that holds the list of props
        /// </summary>
        private static string PROP_INFO_NODE = "propInfo";

        /// <summary>
        /// Initializes a new instance of the <see cref="PedVariation"/> class
        /// </summary>
        /// <param name="parent">
        /// The variation info that owns the ped variation.
        /// </param>
        /// <param name="rootTunable">
        /// The parsed structure tunable that was loaded from the generic tunable file.
        /// </param>
        /// <param name="audioIds">
        /// The audio tunables that define what audio class the components belong to.
        /// </param>
        /// <param name="componentFlags">
        /// The flags enumeration that is parsed from the creature file.
        /// </param>
        /// <param name="componentAudioIds">
        /// The component names with their audio ids if they've been overwritten by a component specific metadata file.
        /// </param>
        /// <param name="anchorPointEnumeration">
        ///  The enumeration which contains the anchor point names for the creature.
        /// </param>
        public PedVariation(
            IModel parent,
            StructureTunable rootTunable,
            Enumeration audioIds,
            Enumeration componentFlags,
            Dictionary<string, List<string>> componentAudioIds,
            Enumeration anchorPointEnumeration)
            : base(parent)
        {
            // A slot's position in "availComp" is its component number, and 255 marks an absent
            // component. For example [0, 255, 1] gives indices {0, 2}. Non-byte items are skipped
            // without advancing the position, and only the first matching array is read.
            List<int> componentIndices = new List<int>();
            foreach (ITunable tunable in rootTunable.Values.Where(c => c is ArrayTunable && c.Name == AVAILABLE_COMPONENT_NODE))
            {
                int i = 0;
                foreach (ITunable itunable in (tunable as ArrayTunable).Items.Where(c => c is IntegerTunableBase<byte>))
                {
                    byte value = (itunable as IntegerTunableBase<byte>).Value;
                    if (value != 255)
                    {
                        componentIndices.Add(i);
                    }

                    i++;
                }

                break;
            }

            // Each of these lists has one entry per "aComponentData3" item, in file order.
            // CreateComponentVariations indexes them by position in componentIndices, so that data
            // must list the available components in the same order.
            List<List<ArrayTunable>> componentTextures = this.GetComponentTextures(rootTunable);
            List<List<BoolTunable>> clothTunables = this.GetClothTunable(rootTunable);
            List<List<U8Tunable>> propMasks = this.GetPropMasks(rootTunable);

            // ComponentNames is indexed by component number, so any available slot above 11
            // throws.
            this.Components = new IComponent[componentIndices.Count];
            for (int i = 0; i < componentIndices.Count; i++)
            {
                int index = componentIndices[i];
                PedComponent component = new PedComponent(ComponentNames[index], index);
                this.Components[i] = component;
            }

            IEnumerable<StructureTunable> componentInfos =
                from t in rootTunable.Values.OfType<ArrayTunable>()
                where t.Name == COMPONENT_INFOS_NODE
                from i in t.Items.OfType<StructureTunable>()
                select i;

            this.CreateComponentVariations(
                componentInfos.ToList(), componentTextures, clothTunables, propMasks, audioIds, componentFlags, componentIndices, componentAudioIds);

            // With an enumeration, the names come from its keys in that order. Otherwise a fixed
            // list of 13 is used. A prop's anchor index picks its name from this list.
            List<string> anchorPointNames = new List<string>();
            if (anchorPointEnumeration != null)
            {
                anchorPointNames.AddRange(anchorPointEnumeration.Values.Keys);
            }
            else
            {
                anchorPointNames.Add("ANCHOR_HEAD");
                anchorPointNames.Add("ANCHOR_EYES");
                anchorPointNames.Add("ANCHOR_EARS");
                anchorPointNames.Add("ANCHOR_MOUTH");
                anchorPointNames.Add("ANCHOR_LEFT_HAND");
                anchorPointNames.Add("ANCHOR_RIGHT_HAND");
                anchorPointNames.Add("ANCHOR_LEFT_WRIST");
                anchorPointNames.Add("ANCHOR_RIGHT_WRIST");
                anchorPointNames.Add("ANCHOR_HIP");
                anchorPointNames.Add("ANCHOR_LEFT_FOOT");
                anchorPointNames.Add("ANCHOR_RIGHT_FOOT");
                anchorPointNames.Add("ANCHOR_PH_L_HAND");
                anchorPointNames.Add("ANCHOR_PH_R_HAND");
            }

            // Only the first "propInfo" structure is used, since the body always breaks or
            // returns. With none, Props and PropVariations stay null.
            foreach (ITunable tunable in rootTunable.Values.Where(c => c is StructureTunable && c.Name == PROP_INFO_NODE))
            {
                StructureTunable propInfoTunable = (StructureTunable)tunable;
                ushort hasAlpha = 0;
                ushort hasDecal = 0;
                ushort hasCutout = 0;
                List<int> availablePropIds = new List<int>();
                ArrayTunable propMetaData = null;
                int numAvailable = 0;
                foreach (KeyValuePair<string, ITunable> kvp in propInfoTunable)
                {
                    if (kvp.Key == "numAvailProps")
                    {
                        numAvailable = (kvp.Value as U8Tunable).Value;
                    }
                    else if (kvp.Key == "hasAlpha")
                    {
                        hasAlpha = (kvp.Value as U16Tunable).Value;
                    }
                    else if (kvp.Key == "hasDecal")
                    {
                        hasDecal = (kvp.Value as U16Tunable).Value;
                    }
                    else if (kvp.Key == "hasCutout")
                    {
                        hasCutout = (kvp.Value as U16Tunable).Value;
                    }
                    else if (kvp.Key == "aMaxPropId")
                    {
                        // Entry i of "aMaxPropId" adds its value's count of copies of i, e.g. [2,
                        // 0, 1] adds 0, 0, 2.
                        int i = 0;
                        foreach (ITunable itunable in (kvp.Value as ArrayTunable).Items.Where(c => c is IntegerTunableBase<byte>))
                        {
                            IntegerTunableBase<byte> integerTunable = (IntegerTunableBase<byte>)itunable;
                            for (int x = 0; x < integerTunable.Value; x++)
                            {
                                availablePropIds.Add(i);
                            }

                            i++;
                        }
                    }
                    else if (kvp.Key == "aPropMetaData")
                    {
                        propMetaData = kvp.Value as ArrayTunable;
                    }
                    else if (kvp.Key == "aAnchors")
                    {
                        foreach (ITunable itunable in (kvp.Value as ArrayTunable).Items)
                        {
                            StructureTunable anchorTunable = itunable as StructureTunable;
                            if (anchorTunable != null)
                            {
                                // Each anchor adds its anchor value once per item in its "props"
                                // array, e.g. anchor 1 with three props adds 1, 1, 1. Both this
                                // and "aMaxPropId" append to the same list.
                                int value =
                                    (anchorTunable["props"] as ArrayTunable).Items
                                    .Count;
                                availablePropIds.AddRange(Enumerable.Repeat((int)(anchorTunable["anchor"] as EnumTunable).Value, value));
                            }
                        }
                    }
                }

                // The total from "aMaxPropId" and "aAnchors" must equal "numAvailProps", or
                // loading fails.
                if (numAvailable != availablePropIds.Count)
                {
                    throw new ParserException("Unable to open ped variation file due to the fact the value in numAvailProps doesn't match the data in the aAnchors array.\r\nRe-exporting the ped should fix this.");
                }

                this.Props = new PedProp[availablePropIds.Count];
                this.PropVariations = new PedPropVariation[availablePropIds.Count];
                for (int i = 0; i < availablePropIds.Count; i++)
                {
                    // Bit i of each 16-bit mask belongs to prop i, e.g. hasAlpha 0x0005 marks
                    // props 0 and 2. Props from 16 on always get false.
                    int flag = 1 << i;
                    bool alpha = (hasAlpha & flag) == flag;
                    bool decal = (hasDecal & flag) == flag;
                    bool cutOut = (hasCutout & flag) == flag;

                    // Each collected anchor value must be a valid index into anchorPointNames.
                    this.Props[i] = new PedProp(anchorPointNames[availablePropIds[i]], availablePropIds[i], alpha, decal, cutOut);
                }

                // Without "aPropMetaData", PropVariations keeps its length but every entry is
                // null.
                if (propMetaData == null)
                {
                    break;
                }

                int index = 0;
                // Metadata structures are paired with Props by position. More structures than
                // props throws, and fewer leaves the trailing variations null.
                foreach (ITunable data in propMetaData.Items.Where(c => c is StructureTunable))
                {
                    StructureTunable propTunable = (StructureTunable)data;
                    this.PropVariations[index] = new PedPropVariation(this, this.Props[index], propTunable, componentFlags);
                    index++;
                }

                return;
            }
        }

        #region Properties
        /// <summary>
        /// Gets the list of components that this ped contains
        /// </summary>
        public IComponent[] Components { get; private set; }

        /// <summary>
        /// Gets the list of this component variations that this ped contains
        /// </summary>
        public IComponentVariation[] ComponentVariations { get; private set; }

        /// <summary>
        /// Gets the list of props that this ped contains
        /// </summary>
        public IProp[] Props { get; private set; }

        /// <summary>
        /// Gets the list of this prop variations that this ped contains
        /// </summary>
        public IPropVariation[] PropVariations { get; private set; }
        #endregion Properties

        #region Helper Functions

        /// <summary>
        /// Gets a list of texture structure tunables that are indexed by
        /// its component then by their drawble index
        /// </summary>
        /// <param name="rootTunable">
        /// The structure tunable to query.
        /// </param>
        /// <returns>
        /// The list of structure tunables extracted from the structure container class.
        /// </returns>
        private List<List<ArrayTunable>> GetComponentTextures(StructureTunable rootTunable)
        {
            // Returns one inner list per "aComponentData3" item. Drawables without an "aTexData"
            // array add nothing, so positions match drawable order only when every drawable has
            // one.
            List<List<ArrayTunable>> output = new List<List<ArrayTunable>>();

            IEnumerable<StructureTunable> componentData =
                from t in rootTunable.Values.OfType<ArrayTunable>()
                where t.Name == COMPONENT_DATA_NODE
                from s in t.Items.OfType<StructureTunable>()
                select s;

            foreach (StructureTunable data in componentData)
            {
                IEnumerable<ArrayTunable> textureData =
                   from s in
                   (from t in data.Values.OfType<ArrayTunable>()
                    where t.Name == DRAWABLE_DATA_NODE
                    from a in t.Items.OfType<StructureTunable>()
                    select a)
                   from t in s.Values.OfType<ArrayTunable>()
                   where t.Name == "aTexData"
                   select t;
                output.Add(textureData.ToList());
            }

            return output;
        }

        /// <summary>
        /// Gets a list of cloth on boolean tunables that are indexed by
        /// its component then by their drawble index
        /// </summary>
        /// <param name="rootTunable">
        /// The structure tunable to query.
        /// </param>
        /// <returns>
        /// The list of boolean tunables extracted from the structure container class.
        /// </returns>
        private List<List<BoolTunable>> GetClothTunable(StructureTunable rootTunable)
        {
            // Returns one inner list per "aComponentData3" item. Only drawables with a "clothData"
            // structure holding an "ownsCloth" bool add an entry, so positions match drawable
            // order only when every drawable has both.
            List<List<BoolTunable>> output = new List<List<BoolTunable>>();

            IEnumerable<StructureTunable> componentData =
                from t in rootTunable.Values.OfType<ArrayTunable>()
                where t.Name == COMPONENT_DATA_NODE
                from s in t.Items.OfType<StructureTunable>()
                select s;

            foreach (StructureTunable data in componentData)
            {
                IEnumerable<StructureTunable> drawableData =
                    from t in data.Values.OfType<ArrayTunable>()
                    where t.Name == DRAWABLE_DATA_NODE
                    from i in t.Items.OfType<StructureTunable>()
                    select i;

                IEnumerable<StructureTunable> clothData =
                    from a in
                    (from s in drawableData
                     from t in s.Values.OfType<StructureTunable>()
                     select new { s, t })
                    where a.t.Name == "clothData"
                    select a.t;

                var ownsCloth = from a in clothData
                           from i in a.Values.OfType<BoolTunable>()
                           where i.Name == "ownsCloth"
                           select i;

                output.Add(ownsCloth.ToList());
            }

            return output;
        }

        /// <summary>
        /// Gets a list of prop mask U8 tunables that are indexed by
        /// its component then by their drawble index
        /// </summary>
        /// <param name="rootTunable">
        /// The structure tunable to query.
        /// </param>
        /// <returns>
        /// The list of U8 tunables extracted from the structure container class.
        /// </returns>
        private List<List<U8Tunable>> GetPropMasks(StructureTunable rootTunable)
        {
            // Returns one inner list per "aComponentData3" item. Drawables without a "propMask"
            // byte add nothing, so positions match drawable order only when every drawable has
            // one.
            List<List<U8Tunable>> output = new List<List<U8Tunable>>();

            IEnumerable<StructureTunable> componentData =
                from t in rootTunable.Values.OfType<ArrayTunable>()
                where t.Name == COMPONENT_DATA_NODE
                from s in t.Items.OfType<StructureTunable>()
                select s;

            foreach (StructureTunable data in componentData)
            {
                IEnumerable<U8Tunable> propMask =
                   from s in
                   (from t in data.Values.OfType<ArrayTunable>()
                    where t.Name == DRAWABLE_DATA_NODE
                    from i in t.Items.OfType<StructureTunable>()
                    select i)
                   from t in s.Values.OfType<U8Tunable>()
                   where t.Name == "propMask"
                   select t;
                output.Add(propMask.ToList());
            }

            return output;
        }

        /// <summary>
        /// Creates all the component variations
        /// </summary>
        /// <param name="compInfos">
        /// The list of structure tunables that represent that component infos.
        /// </param>
        /// <param name="componentTextures">
        /// The list of structure tunables that represent the component texture infos.
        /// </param>
        /// <param name="hasClothTunables">
        /// The list of boolean tunables that represent the whether there is a cloth bound for one of the drawables.
        /// </param>
        /// <param name="propMasks">
        /// The list of u8 tunables that represent the maximum ids for the different drawables prop infos.
        /// </param>
        /// <param name="audioIds">
        /// The audio tunables that define what audio class the components belong to.
        /// </param>
        /// <param name="componentFlags">
        /// The flags enumeration that is parsed from the creature file.
        /// </param>
        /// <param name="componentIndices">
        /// The list of indexes representing what actual index the components in the components list are.
        /// </param>
        /// <param name="componentAudioIds">
        /// The component names with their audio ids if they've been overwritten by a component specific metadata file.
        /// </param>
        private void CreateComponentVariations(
            List<StructureTunable> compInfos,
            List<List<ArrayTunable>> componentTextures,
            List<List<BoolTunable>> hasClothTunables,
            List<List<U8Tunable>> propMasks,
            Enumeration audioIds,
            Enumeration componentFlags,
            List<int> componentIndices,
            Dictionary<string, List<string>> componentAudioIds)
        {
            // One slot per component info. Infos that are skipped below leave their slot null.
            this.ComponentVariations = new IComponentVariation[compInfos.Count];
            // Counts how many infos each component has had so far. That count is the drawable
            // index, e.g. three infos for the same component get orders 0, 1, 2.
            Dictionary<int, int> orders = new Dictionary<int, int>();
            List<IComponent> components = this.Components.ToList();
            for (int i = 0; i < compInfos.Count; i++)
            {
                byte index = this.GetComponentIndex(compInfos, i);

                int componentIndex = -1;
                for (int j = 0; j < componentIndices.Count; j++)
                {
                    if (componentIndices[j] == index)
                    {
                        componentIndex = j;
                        break;
                    }
                }

                // Infos for components not listed as available in "availComp" are skipped.
                if (componentIndex == -1 || componentIndex > components.Count - 1)
                {
                    continue;
                }

                IComponent component = components[componentIndex];

                if (component != null)
                {
                    if (!orders.ContainsKey(componentIndex))
                    {
                        orders.Add(componentIndex, 0);
                    }

                    int order = orders[componentIndex]++;
                    // The order must be within all three per-component lists, or this throws.
                    U8Tunable propMask = propMasks[componentIndex][order];
                    ArrayTunable componentTexture = componentTextures[componentIndex][order];
                    BoolTunable hasCloth = hasClothTunables[componentIndex][order];

                    this.ComponentVariations[i] = new PedComponentVariation(this, component, order, compInfos[i], componentTexture, hasCloth, propMask, audioIds, componentFlags, componentAudioIds);
                }
            }
        }

        /// <summary>
        /// Gets the pedxml component index from the component infos structure tunable passed in.
        /// </summary>
        /// <param name="compInfos">
        /// The list of structure tunables that represent that component infos.
        /// </param>
        /// <param name="i">
        /// The component infos item index that we're querying.
        /// </param>
        /// <returns>
        /// The pedxml component index from the component infos structure tunable passed in.
        /// </returns>
        private byte GetComponentIndex(List<StructureTunable> compInfos, int i)
        {
            // Returns 0 when there is no "pedXml_compIdx" byte, which maps the info to component
            // 0.
            return
                (from t in compInfos[i].Values.OfType<IntegerTunableBase<byte>>()
                 where t.Name == "pedXml_compIdx"
                 select t.Value)
                .FirstOrDefault();
        }
        #endregion
    }
} // LORVIVIO.Metadata.Characters
