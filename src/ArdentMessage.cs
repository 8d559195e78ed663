/*
 * Holds one chat message's sender, chat identifiers and encrypted body as a serializable value
 * with field-by-field equality. The equality operators, Equals and GetHashCode all use the same
 * five fields, so equal messages hash alike and can be matched in sets or dictionaries.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class ArdentMessage : IArdentDataType
{
    public string chatAlias;
    public string chatUID;
    public string senderAlias;
    public string senderCharacter;
    public string encryptedMessage;

	#region Constructors
	public ArdentMessage()
	{
		
	}

	/// <summary>
	/// Arguments come in a different order than the fields are declared: chatUID, senderAlias,
	/// chatAlias, senderCharacter, encryptedMessage.
	/// </summary>
	public ArdentMessage(string _chatUID, string _senderAlias, string _chatAlias, string _senderCharacter, string _encryptedMessage)
	{
		this.chatUID = _chatUID;
		this.senderAlias = _senderAlias;
		this.chatAlias = _chatAlias;
		this.senderCharacter = _senderCharacter;
		this.encryptedMessage = _encryptedMessage;
	}
	#endregion

	#region Equality
	public override bool Equals(object _obj)
	{
		// A non-message argument becomes null through the as cast, so the operator returns false
		// instead of throwing.
		return this == (_obj as ArdentMessage);
	}
	public override int GetHashCode()
	{
		return (chatUID, senderAlias, chatAlias, senderCharacter, encryptedMessage).GetHashCode();
	}
	public string GetName()
	{
		return senderAlias;
	}
	public static bool operator ==(ArdentMessage _data1, ArdentMessage _data2)
	{
		bool firstIsNull = ReferenceEquals(_data1, null);
		bool secondIsNull = ReferenceEquals(_data2, null);
		if (firstIsNull || secondIsNull)
		{
			return firstIsNull && secondIsNull;
		}

		if (_data1.chatUID != _data2.chatUID)
			return false;

		if (_data1.senderAlias != _data2.senderAlias)
			return false;

		if (_data1.chatAlias != _data2.chatAlias)
			return false;

		if (_data1.senderCharacter != _data2.senderCharacter)
			return false;

		if (_data1.encryptedMessage != _data2.encryptedMessage)
			return false;

		return true;
	}
	public static bool operator !=(ArdentMessage _data1, ArdentMessage _data2)
	{
		return !(_data1 == _data2);
	}
	#endregion
}
