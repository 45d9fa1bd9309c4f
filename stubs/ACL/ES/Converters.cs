// Stand-in for the maker's event-sourcing framework (ACL.ES.Converters): JSON forms of ids and record arrays.
using Newtonsoft.Json;

namespace ACL.ES.Converters
{
	/// <summary>Writes an <see cref="AggregateID{T}"/> as its Guid string.</summary>
	public class AggregateIDJsonConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType) => objectType.IsGenericType && objectType.GetGenericTypeDefinition() == typeof(AggregateID<>);
		public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) => writer.WriteValue(((IAggregateID)value!).ID.ToString());
		public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
		{
			var type = Nullable.GetUnderlyingType(objectType) ?? objectType;
			if (reader.TokenType == JsonToken.Null) return objectType == type ? Activator.CreateInstance(type) : null;
			var text = reader.Value?.ToString();
			return Activator.CreateInstance(type, string.IsNullOrEmpty(text) ? Guid.Empty : Guid.Parse(text));
		}
	}

	/// <summary>The converter for the ids of one aggregate type, for clients that read ids from JSON.</summary>
	public class AggregateIDConverter<T> : JsonConverter<AggregateID<T>>
	{
		public override void WriteJson(JsonWriter writer, AggregateID<T> value, JsonSerializer serializer) => writer.WriteValue(value.ID.ToString());
		public override AggregateID<T> ReadJson(JsonReader reader, Type objectType, AggregateID<T> existingValue, bool hasExistingValue, JsonSerializer serializer)
			=> reader.Value?.ToString() is { Length: > 0 } s ? new(Guid.Parse(s)) : default;
	}
}

namespace ACL.ES
{
	using ACL.Sys;

	/// <summary>Hands the JSON converter for <see cref="RecordMemberArray{T}"/> members to the store.</summary>
	public static class RecordMemberArrayConverterFactory
	{
		public static JsonConverter? GetConverter(Type type) =>
			type.IsGenericType && type.GetGenericTypeDefinition() == typeof(RecordMemberArray<>)
				? (JsonConverter)Activator.CreateInstance(typeof(RecordMemberArrayConverter<>).MakeGenericType(type.GetGenericArguments()))!
				: null;

		class RecordMemberArrayConverter<T> : JsonConverter<RecordMemberArray<T>>
		{
			public override void WriteJson(JsonWriter writer, RecordMemberArray<T>? value, JsonSerializer serializer)
			{
				if (value is null) writer.WriteNull();
				else serializer.Serialize(writer, value.ToArray(), typeof(T[]));
			}

			public override RecordMemberArray<T>? ReadJson(JsonReader reader, Type objectType, RecordMemberArray<T>? existingValue, bool hasExistingValue, JsonSerializer serializer)
				=> reader.TokenType == JsonToken.Null ? null : new RecordMemberArray<T>(serializer.Deserialize<T[]>(reader) ?? []);
		}
	}
}
