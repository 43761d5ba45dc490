<ParserSchema>
  <!-- content.xml: only the members ContentStar reads or writes. -->
  <structdef type="CDataFileMgr::ContentsOfDataFileXml">
    <array name="dataFiles"><struct type="CDataFileMgr::DataFile" /></array>
    <array name="contentChangeSets"><struct type="CDataFileMgr::ContentChangeSet" /></array>
  </structdef>
  <structdef type="CDataFileMgr::DataFile">
    <string name="filename" />
    <enum name="fileType" type="eDataFileType" />
    <enum name="contents" type="eDataFileContents" />
    <bool name="disabled" />
    <bool name="persistent" />
  </structdef>
  <structdef type="CDataFileMgr::ContentChangeSet">
    <string name="changeSetName" />
    <array name="filesToEnable"><string /></array>
    <array name="mapChangeSetData"><struct type="CDataFileMgr::MapChangeSetData" /></array>
  </structdef>
  <structdef type="CDataFileMgr::MapChangeSetData">
    <array name="filesToEnable"><string /></array>
  </structdef>
  <enumdef type="eDataFileType">
    <enumval name="RPF_FILE" />
    <enumval name="AUDIO_SOUNDDATA" />
    <enumval name="SHOP_PED_APPAREL_META_FILE" />
    <enumval name="CONTENT_UNLOCKING_META_FILE" />
  </enumdef>
  <enumdef type="eDataFileContents">
    <enumval name="CONTENTS_DEFAULT" />
    <enumval name="CONTENTS_MAP" />
  </enumdef>
</ParserSchema>
