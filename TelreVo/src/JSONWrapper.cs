/*
 * Routes JSON serialization and deserialization through JsonFx's JsonReader and JsonWriter behind
 * one static entry point.
 */
using System;
using JsonFx;
using JsonFx.Json;

public static class JSONWrapper
{
	public static T Deserialize<T>(string json)
	{
		return JsonReader.Deserialize<T>(json);
	}
	
	public static string Serialize<T>(T obj)
	{
		return JsonWriter.Serialize(obj);
	}
	
	public static object Deserialize(string json, Type type)
	{
		return JsonReader.Deserialize(json, type);
	}
}
