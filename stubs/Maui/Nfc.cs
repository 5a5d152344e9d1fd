// Stand-in of Plugin.NFC on the phone stand-in: a tag held to the phone reaches the app only while it listens.
namespace Plugin.NFC;

public delegate void NdefMessageReceivedEventHandler(ITagInfo tagInfo);

public class NFCNdefRecord
{
	public string Message { get; init; }
}

public interface ITagInfo
{
	bool IsEmpty { get; }
	bool IsSupported { get; }
	NFCNdefRecord[] Records { get; }
}

public static class CrossNFC
{
	public static NFCImplementation Current { get; internal set; } = new();
}

public class NFCImplementation
{
	bool _listening;
	/// <summary>
	/// Always true, unlike Plugin.NFC, which checks the device.
	/// </summary>
	public bool IsAvailable => true;
	public bool IsEnabled => true;
	public event NdefMessageReceivedEventHandler OnMessageReceived;
	public event EventHandler OniOSReadingSessionCancelled;

	public void StartListening() => _listening = true;

	// A tag with one record holding the message, or an empty tag (no message), held to the phone
	internal bool Read(string message)
	{
		if (_listening)
			OnMessageReceived?.Invoke(new Tag(message));
		return _listening;
	}

	record Tag(string Message) : ITagInfo
	{
		public bool IsEmpty => Message == null;
		public bool IsSupported => true;
		public NFCNdefRecord[] Records => IsEmpty ? [] : [new NFCNdefRecord { Message = Message }];
	}
}
