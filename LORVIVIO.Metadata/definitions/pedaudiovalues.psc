<ParserSchema>
  <!-- The audio values file: the audio ids each component may take. -->
  <structdef type="workbench::PedVariation::AudioValues">
    <struct name="ComponentAudioIds" type="ComponentAudioIds" />
  </structdef>
  <structdef type="ComponentAudioIds">
    <array name="audioIdVarations"><struct type="ComponentAudioId" /></array>
  </structdef>
  <structdef type="ComponentAudioId">
    <string name="componentName" />
    <bitset name="audioIds" type="workbench::PedVariation::AudioIds" />
  </structdef>
  <enumdef type="workbench::PedVariation::AudioIds">
    <enumval name="AUDIO_NONE" />
    <enumval name="AUDIO_BOOTS" />
    <enumval name="AUDIO_HEELS" />
    <enumval name="AUDIO_TRAINERS" />
    <enumval name="AUDIO_LEATHER" />
    <enumval name="AUDIO_DENIM" />
  </enumdef>
</ParserSchema>
