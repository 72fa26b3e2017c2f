// Stand-in for the Microsoft.PowerBI.Api NuGet package (not served here), written from this project's callers.
using System.Text.Json;
using Newtonsoft.Json.Converters;
using Nj = Newtonsoft.Json;
using Stj = System.Text.Json.Serialization;

namespace Microsoft.PowerBI.Api.Models
{
    /// <summary>State of an export-to-file job (JSON: its name).</summary>
    [Nj.JsonConverter(typeof(StringEnumConverter)), Stj.JsonConverter(typeof(Stj.JsonStringEnumConverter))]
    public enum ExportState { Undefined, NotStarted, Running, Succeeded, Failed }

    /// <summary>Export file format (JSON: its name).</summary>
    [Nj.JsonConverter(typeof(StringEnumConverter)), Stj.JsonConverter(typeof(Stj.JsonStringEnumConverter))]
    public enum FileFormat { PDF, PPTX, PNG, XLSX, CSV }

    /// <summary>Access level of an embed token (JSON: its name).</summary>
    [Nj.JsonConverter(typeof(StringEnumConverter)), Stj.JsonConverter(typeof(Stj.JsonStringEnumConverter))]
    public enum TokenAccessLevel { View, Edit }

    /// <summary>Workspace access right: an open set of names, assignable from a string (e.g. an enum's ToString()).</summary>
    [Nj.JsonConverter(typeof(StringValueConverter)), Stj.JsonConverter(typeof(StringValueConverter<GroupUserAccessRight>))]
    public readonly struct GroupUserAccessRight : IEquatable<GroupUserAccessRight>
    {
        public static readonly GroupUserAccessRight None = new("None"), Member = new("Member"), Admin = new("Admin"), Contributor = new("Contributor");
        private readonly string _value;
        public GroupUserAccessRight(string value) => _value = value;
        public static implicit operator GroupUserAccessRight(string value) => new(value);
        public static bool operator ==(GroupUserAccessRight a, GroupUserAccessRight b) => a.Equals(b);
        public static bool operator !=(GroupUserAccessRight a, GroupUserAccessRight b) => !a.Equals(b);
        public bool Equals(GroupUserAccessRight other) => string.Equals(_value, other._value, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is GroupUserAccessRight other && Equals(other);
        public override int GetHashCode() => _value == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_value);
        public override string ToString() => _value;
    }

    /// <summary>Kind of workspace member: an open set of names, assignable from a string.</summary>
    [Nj.JsonConverter(typeof(StringValueConverter)), Stj.JsonConverter(typeof(StringValueConverter<PrincipalType>))]
    public readonly struct PrincipalType : IEquatable<PrincipalType>
    {
        public static readonly PrincipalType App = new("App"), User = new("User");
        private readonly string _value;
        public PrincipalType(string value) => _value = value;
        public static implicit operator PrincipalType(string value) => new(value);
        public static bool operator ==(PrincipalType a, PrincipalType b) => a.Equals(b);
        public static bool operator !=(PrincipalType a, PrincipalType b) => !a.Equals(b);
        public bool Equals(PrincipalType other) => string.Equals(_value, other._value, StringComparison.OrdinalIgnoreCase);
        public override bool Equals(object obj) => obj is PrincipalType other && Equals(other);
        public override int GetHashCode() => _value == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(_value);
        public override string ToString() => _value;
    }

    /// <summary>Newtonsoft: writes a string-valued struct as its name, reads it back through its (string) constructor.</summary>
    internal sealed class StringValueConverter : Nj.JsonConverter
    {
        public override bool CanConvert(Type objectType) => true;
        public override void WriteJson(Nj.JsonWriter writer, object value, Nj.JsonSerializer serializer) => writer.WriteValue(value?.ToString());
        public override object ReadJson(Nj.JsonReader reader, Type objectType, object existingValue, Nj.JsonSerializer serializer)
            => reader.TokenType == Nj.JsonToken.Null ? null : Activator.CreateInstance(Nullable.GetUnderlyingType(objectType) ?? objectType, Convert.ToString(reader.Value));
    }

    /// <summary>System.Text.Json (ASP.NET in/out): the same, for one struct type.</summary>
    internal sealed class StringValueConverter<T> : Stj.JsonConverter<T> where T : struct
    {
        public override T Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options) => (T)Activator.CreateInstance(typeof(T), reader.GetString());
        public override void Write(Utf8JsonWriter writer, T value, JsonSerializerOptions options) => writer.WriteStringValue(value.ToString());
    }
}
