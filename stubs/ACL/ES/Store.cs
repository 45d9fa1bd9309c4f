// Stand-in for the maker's event-sourcing framework (ACL.ES): the append-only JSON event store.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace ACL.ES;

public interface IStore
{
	void Append(IAggregateMessage @event);
	IEnumerable<IAggregateMessage> ReadAll();
}

public static class StoreHelper
{
	/// <summary>The folder that holds the stores; a relative store name is taken from here.</summary>
	public static string DataFolder { get; set; } = Path.Combine(Environment.CurrentDirectory, "data");

	/// <summary>Gives the file of the store <paramref name="name"/> and the event types it can hold.</summary>
	public static (string path, Type[] types) InitStore(string name, bool inMemory, bool deleteExisting, IEnumerable<Type> relevantTypes)
	{
		var path = Path.IsPathRooted(name) ? name : Path.Combine(DataFolder, name + ".events");
		Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path))!);
		if (deleteExisting && File.Exists(path)) File.Delete(path);
		var types = relevantTypes.Where(t => t != null && !t.IsAbstract && typeof(IAggregateMessage).IsAssignableFrom(t)).Distinct().ToArray();
		return (path, types);
	}
}

/// <summary>Appends each event as one JSON line with its type name; reads them back in order.</summary>
public class JSONFileStore : IStore
{
	readonly string FilePath;
	readonly Dictionary<string, Type> Types;
	public JsonSerializerSettings Settings { get; }

	public JSONFileStore(string filePath, IEnumerable<Type> types, Func<Type, JsonConverter?>? getConverter = null)
	{
		FilePath = filePath;
		Types = types.GroupBy(t => t.FullName!).ToDictionary(g => g.Key, g => g.First());
		Settings = Json.CreateSettings(getConverter);
	}

	public void Append(IAggregateMessage @event)
	{
		var line = new JObject
		{
			["type"] = @event.GetType().FullName,
			["data"] = JObject.FromObject(@event, JsonSerializer.Create(Settings))
		}.ToString(Formatting.None);
		lock (this) File.AppendAllText(FilePath, line + "\n");
	}

	public IEnumerable<IAggregateMessage> ReadAll()
	{
		if (!File.Exists(FilePath)) yield break;
		var serializer = JsonSerializer.Create(Settings);
		foreach (var line in File.ReadLines(FilePath))
		{
			if (string.IsNullOrWhiteSpace(line)) continue;
			var o = JObject.Parse(line);
			if (!Types.TryGetValue((string)o["type"]!, out var type))
			{
				Sys.Log.Error("unknown event type in store: " + o["type"]);
				continue;
			}
			var data = (JObject)o["data"]!;
			var @event = (IAggregateMessage)data.ToObject(type, serializer)!;
			@event.Timestamp = data["Timestamp"]!.ToObject<DateTimeOffset>();
			yield return @event;
		}
	}
}

public static class Json
{
	public static JsonSerializerSettings CreateSettings(Func<Type, JsonConverter?>? getConverter = null) => new()
	{
		TypeNameHandling = TypeNameHandling.Auto,
		ContractResolver = new Resolver(getConverter ?? RecordMemberArrayConverterFactory.GetConverter),
		DateParseHandling = DateParseHandling.DateTimeOffset,
		NullValueHandling = NullValueHandling.Include
	};

	class Resolver(Func<Type, JsonConverter?> getConverter) : DefaultContractResolver
	{
		protected override JsonContract CreateContract(Type objectType)
		{
			var contract = base.CreateContract(objectType);
			contract.Converter ??= getConverter(objectType);
			return contract;
		}

		protected override JsonProperty CreateProperty(System.Reflection.MemberInfo member, MemberSerialization memberSerialization)
		{
			var property = base.CreateProperty(member, memberSerialization);
			if (member is System.Reflection.PropertyInfo { CanWrite: false } p && p.GetMethod?.IsStatic == false
				&& p.DeclaringType?.GetProperty("EqualityContract", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance) != null
				&& p.DeclaringType.GetConstructors().All(c => c.GetParameters().All(a => !string.Equals(a.Name, p.Name, StringComparison.OrdinalIgnoreCase))))
				property.Ignored = true; // computed members of records are not data
			return property;
		}
	}
}
