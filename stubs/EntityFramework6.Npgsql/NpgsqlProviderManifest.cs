// Stand-in for the Entity Framework 6 provider for PostgreSQL (EntityFramework6.Npgsql), which no
// registry here serves: the provider manifest, i.e. the PostgreSQL store types and how they map to
// the EDM primitive types of the model. Written from what the program's model and migrations use.
using System;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Xml;

namespace EntityFramework6.Npgsql
{
    public class NpgsqlProviderManifest : DbXmlEnabledProviderManifest
    {
        public const string ManifestToken = "9.5";

        private const string ManifestXml =
@"<?xml version=""1.0"" encoding=""utf-8""?>
<ProviderManifest Namespace=""Npgsql"" xmlns=""http://schemas.microsoft.com/ado/2006/04/edm/providermanifest"">
  <Types>
    <Type Name=""bool"" PrimitiveTypeKind=""Boolean"" />
    <Type Name=""int2"" PrimitiveTypeKind=""Int16"" />
    <Type Name=""int4"" PrimitiveTypeKind=""Int32"" />
    <Type Name=""int8"" PrimitiveTypeKind=""Int64"" />
    <Type Name=""float4"" PrimitiveTypeKind=""Single"" />
    <Type Name=""float8"" PrimitiveTypeKind=""Double"" />
    <Type Name=""numeric"" PrimitiveTypeKind=""Decimal"">
      <FacetDescriptions>
        <Precision Minimum=""1"" Maximum=""1000"" DefaultValue=""18"" Constant=""false"" />
        <Scale Minimum=""0"" Maximum=""1000"" DefaultValue=""2"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""text"" PrimitiveTypeKind=""String"">
      <FacetDescriptions>
        <MaxLength DefaultValue=""1073741823"" Constant=""true"" />
        <Unicode DefaultValue=""true"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""varchar"" PrimitiveTypeKind=""String"">
      <FacetDescriptions>
        <MaxLength Minimum=""1"" Maximum=""10485760"" DefaultValue=""10485760"" Constant=""false"" />
        <Unicode DefaultValue=""true"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""bpchar"" PrimitiveTypeKind=""String"">
      <FacetDescriptions>
        <MaxLength Minimum=""1"" Maximum=""10485760"" DefaultValue=""1"" Constant=""false"" />
        <Unicode DefaultValue=""true"" Constant=""true"" />
        <FixedLength DefaultValue=""true"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""bytea"" PrimitiveTypeKind=""Binary"">
      <FacetDescriptions>
        <MaxLength DefaultValue=""2147483647"" Constant=""true"" />
        <FixedLength DefaultValue=""false"" Constant=""true"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""timestamp"" PrimitiveTypeKind=""DateTime"">
      <FacetDescriptions>
        <Precision Minimum=""0"" Maximum=""6"" DefaultValue=""6"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""timestamptz"" PrimitiveTypeKind=""DateTimeOffset"">
      <FacetDescriptions>
        <Precision Minimum=""0"" Maximum=""6"" DefaultValue=""6"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""interval"" PrimitiveTypeKind=""Time"">
      <FacetDescriptions>
        <Precision Minimum=""0"" Maximum=""6"" DefaultValue=""6"" Constant=""false"" />
      </FacetDescriptions>
    </Type>
    <Type Name=""uuid"" PrimitiveTypeKind=""Guid"" />
  </Types>
</ProviderManifest>";

        public NpgsqlProviderManifest() : base(XmlReader.Create(new StringReader(ManifestXml)))
        {
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            throw new ProviderIncompatibleException("The PostgreSQL provider stand-in has no " + informationType + ".");
        }

        /// <summary>Store type (as the database describes a column) to the EDM type of the model.</summary>
        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var name = storeType.EdmType.Name.ToLowerInvariant();
            var edm = PrimitiveType.GetEdmPrimitiveType(((PrimitiveType)storeType.EdmType).PrimitiveTypeKind);
            switch (name)
            {
                case "text": return TypeUsage.CreateStringTypeUsage(edm, true, false);
                case "varchar": return MaxLength(storeType, out var n) ? TypeUsage.CreateStringTypeUsage(edm, true, false, n) : TypeUsage.CreateStringTypeUsage(edm, true, false);
                // bpchar keeps FixedLength true, so a bpchar(10) column reads back as a
                // fixed-length Unicode string of length 10. varchar gives the same string type,
                // but not fixed length.
                case "bpchar": return MaxLength(storeType, out var m) ? TypeUsage.CreateStringTypeUsage(edm, true, true, m) : TypeUsage.CreateStringTypeUsage(edm, true, true);
                case "bytea": return TypeUsage.CreateBinaryTypeUsage(edm, false);
                case "numeric":
                    if (storeType.Facets.TryGetValue("Precision", false, out var p) && !p.IsUnbounded && p.Value != null
                        && storeType.Facets.TryGetValue("Scale", false, out var s) && !s.IsUnbounded && s.Value != null)
                        return TypeUsage.CreateDecimalTypeUsage(edm, (byte)p.Value, (byte)s.Value);
                    return TypeUsage.CreateDecimalTypeUsage(edm);
                case "timestamp": return TypeUsage.CreateDateTimeTypeUsage(edm, null);
                case "timestamptz": return TypeUsage.CreateDateTimeOffsetTypeUsage(edm, null);
                case "interval": return TypeUsage.CreateTimeTypeUsage(edm, null);
                default: return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        /// <summary>EDM type of the model to the PostgreSQL column type.</summary>
        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            switch (kind)
            {
                case PrimitiveTypeKind.Boolean: return Store("bool");
                case PrimitiveTypeKind.Byte:
                case PrimitiveTypeKind.SByte:
                case PrimitiveTypeKind.Int16: return Store("int2");
                case PrimitiveTypeKind.Int32: return Store("int4");
                case PrimitiveTypeKind.Int64: return Store("int8");
                case PrimitiveTypeKind.Single: return Store("float4");
                case PrimitiveTypeKind.Double: return Store("float8");
                case PrimitiveTypeKind.Guid: return Store("uuid");
                case PrimitiveTypeKind.DateTime: return TypeUsage.CreateDateTimeTypeUsage(StoreType("timestamp"), null);
                case PrimitiveTypeKind.DateTimeOffset: return TypeUsage.CreateDateTimeOffsetTypeUsage(StoreType("timestamptz"), null);
                case PrimitiveTypeKind.Time: return TypeUsage.CreateTimeTypeUsage(StoreType("interval"), null);
                case PrimitiveTypeKind.Binary: return TypeUsage.CreateBinaryTypeUsage(StoreType("bytea"), false);
                case PrimitiveTypeKind.Decimal:
                    if (edmType.Facets.TryGetValue("Precision", false, out var p) && !p.IsUnbounded && p.Value != null
                        && edmType.Facets.TryGetValue("Scale", false, out var s) && !s.IsUnbounded && s.Value != null)
                        return TypeUsage.CreateDecimalTypeUsage(StoreType("numeric"), (byte)p.Value, (byte)s.Value);
                    // Without bounded precision and scale, a decimal becomes numeric(18,2),
                    // matching the manifest's facet defaults and the (18,2) that the migration
                    // generator writes.
                    return TypeUsage.CreateDecimalTypeUsage(StoreType("numeric"), 18, 2);
                case PrimitiveTypeKind.String:
                    // FixedLength counts only when its facet holds true. A fixed-length string
                    // with MaxLength 10 maps to bpchar(10), but one with no bounded MaxLength maps
                    // to text and loses its fixed length.
                    var fixedLength = edmType.Facets.TryGetValue("FixedLength", false, out var f) && f.Value is bool b && b;
                    if (MaxLength(edmType, out var n))
                        return TypeUsage.CreateStringTypeUsage(StoreType(fixedLength ? "bpchar" : "varchar"), true, fixedLength, n);
                    return TypeUsage.CreateStringTypeUsage(StoreType("text"), true, false);
                default:
                    throw new NotSupportedException("No PostgreSQL type for " + kind + ".");
            }
        }

        private static bool MaxLength(TypeUsage type, out int length)
        {
            length = 0;
            if (type.Facets.TryGetValue("MaxLength", false, out var facet) && !facet.IsUnbounded && facet.Value is int n)
            {
                length = n;
                return true;
            }
            return false;
        }

        private PrimitiveType StoreType(string name)
        {
            foreach (var type in GetStoreTypes())
            {
                if (type.Name == name) return type;
            }
            throw new NotSupportedException(name);
        }

        private TypeUsage Store(string name)
        {
            return TypeUsage.CreateDefaultTypeUsage(StoreType(name));
        }

        public override bool SupportsEscapingLikeArgument(out char escapeCharacter)
        {
            escapeCharacter = '\\';
            return true;
        }

        public override string EscapeLikeArgument(string argument)
        {
            return argument.Replace("\\", "\\\\").Replace("%", "\\%").Replace("_", "\\_");
        }

        public override bool SupportsInExpression()
        {
            return true;
        }
    }
}
