// Host side of the LethalNetworkAPI stand-in (no such type in LethalNetworkAPI): what one machine sends to
// the others is written as a line `send NAME to [ids] JSON`; the host hands in what the others send.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace LethalNetworkAPI;

internal interface ITransportMessage
{
    string Identifier { get; }

    void Receive(ulong fromClientId, string json);
}

public static class Transport
{
    private static readonly Dictionary<string, ITransportMessage> Messages = new();

    // Fields only, the way LethalNetworkAPI's serializer sees the message types (their properties,
    // such as StartData.IsValid, are computed and not sent).
    private static readonly JsonSerializerOptions Options = new()
    {
        IncludeFields = true,
        TypeInfoResolver = new DefaultJsonTypeInfoResolver
        {
            Modifiers =
            {
                info =>
                {
                    if (info.Kind != JsonTypeInfoKind.Object)
                    {
                        return;
                    }

                    for (int i = info.Properties.Count - 1; i >= 0; i--)
                    {
                        if (info.Properties[i].AttributeProvider is not FieldInfo)
                        {
                            info.Properties.RemoveAt(i);
                        }
                    }
                },
            },
        },
    };

    /// <summary>Every line sent to another machine so far.</summary>
    public static List<string> Sent { get; } = new();

    /// <summary>Raised with each line sent to another machine.</summary>
    public static event Action<string>? OnSent;

    /// <summary>
    /// A message from another machine: the server handler runs when this machine is the server,
    /// else the client handler. Unknown names are ignored, as the real API drops them.
    /// </summary>
    public static void Receive(string name, ulong fromClientId, string json)
    {
        if (Messages.TryGetValue(name, out ITransportMessage? message))
        {
            message.Receive(fromClientId, json);
        }
    }

    /// <summary>Forgets the sent lines (the registered messages stay, as the plug-in registered them).</summary>
    public static void Clear()
    {
        Sent.Clear();
    }

    internal static void Register(ITransportMessage message)
    {
        Messages[message.Identifier] = message;
    }

    internal static void Send(string name, ulong[] targets, string json)
    {
        string line = $"send {name} to [{string.Join(",", targets)}] {json}";
        Sent.Add(line);
        OnSent?.Invoke(line);
    }

    internal static string Serialize<T>(T data) => JsonSerializer.Serialize(data, Options);

    internal static T Deserialize<T>(string json) => JsonSerializer.Deserialize<T>(json, Options)!;
}
