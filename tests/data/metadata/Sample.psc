<ParserSchema>
  <structdef type="Test::Sample">
    <bool name="flag" />
    <u8 name="small" />
    <u16 name="medium" />
    <u32 name="large" />
    <s32 name="signed" />
    <float name="ratio" />
    <string name="label" />
    <enum name="kind" type="eKind" />
    <bitset name="bits" type="eKind" />
    <struct name="child" type="Test::Child" />
    <array name="children"><struct type="Test::Child" /></array>
    <array name="ids" size="3"><u8 /></array>
    <pointer name="link" type="Test::Child" policy="owner" />
    <string name="scope::note" />
  </structdef>
  <structdef type="Test::Child">
    <string name="name" />
    <s32 name="count" />
  </structdef>
  <enumdef type="eKind">
    <enumval name="KIND_NONE" />
    <enumval name="KIND_SOME" value="4" />
    <enumval name="KIND_MORE" />
  </enumdef>
</ParserSchema>
