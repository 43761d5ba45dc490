<ParserSchema>
  <!-- setup2.xml: only the members ContentStar reads or writes. -->
  <structdef type="SSetupData">
    <string name="deviceName" />
    <string name="datFile" />
    <string name="timeStamp" />
    <string name="nameHash" />
    <array name="contentChangeSets"><string /></array>
    <array name="contentChangeSetGroups"><struct type="SContentChangeSetGroup" /></array>
    <enum name="type" type="eExtraContentPackType" />
    <s32 name="order" />
    <s32 name="subPackCount" />
  </structdef>
  <structdef type="SContentChangeSetGroup">
    <string name="NameHash" />
    <array name="ContentChangeSets"><string /></array>
  </structdef>
  <enumdef type="eExtraContentPackType">
    <enumval name="EXTRACONTENT_TU_PACK" />
    <enumval name="EXTRACONTENT_PAID_PACK" />
  </enumdef>
</ParserSchema>
