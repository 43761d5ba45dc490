<ParserSchema>
  <!-- A ped variation file: only the members LORVIVIO.Metadata.Characters reads or writes. -->
  <structdef type="CPedVariationInfo">
    <array name="availComp" size="12"><u8 /></array>
    <array name="aComponentData3"><struct type="CPVComponentData" /></array>
    <array name="compInfos"><struct type="CComponentInfo" /></array>
    <struct name="propInfo" type="CPedPropInfo" />
    <array name="aSelectionSets"><struct type="CPedSelectionSet" /></array>
  </structdef>
  <structdef type="CPVComponentData">
    <array name="aDrawblData3"><struct type="CPVDrawblData" /></array>
  </structdef>
  <structdef type="CPVDrawblData">
    <u8 name="propMask" />
    <array name="aTexData"><struct type="CPVTextureData" /></array>
    <struct name="clothData" type="CPVDrawblData::CPVClothComponentData" />
  </structdef>
  <structdef type="CPVDrawblData::CPVClothComponentData">
    <bool name="ownsCloth" />
  </structdef>
  <structdef type="CPVTextureData">
    <u8 name="texId" />
    <u8 name="distribution" />
  </structdef>
  <structdef type="CComponentInfo">
    <string name="pedXml_audioID" />
    <string name="pedXml_audioID2" />
    <array name="pedXml_expressionMods" size="5"><float /></array>
    <u32 name="flags" />
    <bitset name="inclusions" />
    <bitset name="exclusions" />
    <bitset name="pedXml_vfxComps" />
    <u16 name="pedXml_flags" />
    <u8 name="pedXml_compIdx" />
    <u8 name="pedXml_inclusionID" />
    <u8 name="pedXml_exclusionID" />
  </structdef>
  <structdef type="CPedPropInfo">
    <u8 name="numAvailProps" />
    <u16 name="hasAlpha" />
    <u16 name="hasDecal" />
    <u16 name="hasCutout" />
    <array name="aPropMetaData"><struct type="CPedPropMetaData" /></array>
    <array name="aAnchors"><struct type="CAnchorProps" /></array>
  </structdef>
  <structdef type="CPedPropMetaData">
    <array name="expressionMods" size="5"><float /></array>
    <array name="texData"><struct type="CPedPropTexData" /></array>
    <u32 name="propFlags" />
    <u16 name="flags" />
    <u8 name="propId" />
    <u8 name="stickyness" />
  </structdef>
  <structdef type="CPedPropTexData">
    <u8 name="inclusionId" />
    <u8 name="exclusionId" />
    <u8 name="texId" />
    <bitset name="inclusions" />
    <bitset name="exclusions" />
    <u8 name="distribution" />
  </structdef>
  <structdef type="CAnchorProps">
    <array name="props"><u8 /></array>
    <enum name="anchor" type="eAnchorPoints" />
  </structdef>
  <structdef type="CPedSelectionSet">
    <string name="name" />
    <array name="compDrawableId" size="12"><u8 /></array>
    <array name="compTexId" size="12"><u8 /></array>
    <array name="propAnchorId" size="6"><u8 /></array>
    <array name="propDrawableId" size="6"><u8 /></array>
    <array name="propTexId" size="6"><u8 /></array>
  </structdef>
  <enumdef type="ePedCompFlags">
    <enumval name="PV_FLAG_NONE" />
    <enumval name="PV_FLAG_BULKY" value="1" />
    <enumval name="PV_FLAG_JACKET" value="2" />
    <enumval name="PV_FLAG_HAT" value="4" />
    <enumval name="PV_FLAG_GLASSES" value="8" />
  </enumdef>
  <enumdef type="eAnchorPoints">
    <enumval name="ANCHOR_HEAD" />
    <enumval name="ANCHOR_EYES" />
    <enumval name="ANCHOR_EARS" />
    <enumval name="ANCHOR_MOUTH" />
    <enumval name="ANCHOR_LEFT_HAND" />
    <enumval name="ANCHOR_RIGHT_HAND" />
    <enumval name="ANCHOR_LEFT_WRIST" />
    <enumval name="ANCHOR_RIGHT_WRIST" />
    <enumval name="ANCHOR_HIP" />
    <enumval name="ANCHOR_LEFT_FOOT" />
    <enumval name="ANCHOR_RIGHT_FOOT" />
    <enumval name="ANCHOR_PH_L_HAND" />
    <enumval name="ANCHOR_PH_R_HAND" />
  </enumdef>
</ParserSchema>
