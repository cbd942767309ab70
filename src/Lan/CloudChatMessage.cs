using System.Net.Http;
using System.Net.Http.Json;
using System.Windows;
using System.Windows.Controls;
using Garvora.Auth;

namespace WeldeFen.Lan;

/// <summary>One message in a cloud chat thread.</summary>
public sealed record CloudChatMessage(string Id, string ClientMsgId, string Text, string Ts, string AuthorSub, string AuthorName, string AuthorRole);
