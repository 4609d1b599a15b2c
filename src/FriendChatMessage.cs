/*
 * One chat message, built from fields or from a JSON object with single-letter keys, and written
 * back to a dictionary with those keys.
 */
using System;
using System.Collections.Generic;

using PlayFab;

public class FriendChatMessage {

	public const string kStatus = "s";
	public const string vIncoming = "i";
    public const string vOutgoing = "o";
    public const string kMessage = "m";
    public const string kDate = "d";

	public string status;
	public string message;
    public string date;
    /// <summary>
    /// Stays MinValue when the date is empty or unparseable; otherwise the parsed time in UTC.
    /// </summary>
    public DateTime dateTime = DateTime.MinValue;

    public FriendChatMessage(string status, string message, string date)
    {
        this.status = status;
        this.message = message;
        this.date = date;

        DateTime dateTime;
        // DateTime.TryParse uses the current culture, so the same text can parse differently
        // across device settings.
        if (!String.IsNullOrEmpty(date) && DateTime.TryParse(date, out dateTime)) {
            this.dateTime = dateTime.ToUniversalTime();
        }
    }

	public FriendChatMessage(JsonObject dict) {
        // A non-string value becomes null through the as cast.
        this.status = dict[kStatus] as string;
        this.message = dict[kMessage] as string;
        this.date = dict[kDate] as string;

        DateTime dateTime;
        if (!String.IsNullOrEmpty(date) && DateTime.TryParse(date, out dateTime)) {
            this.dateTime = dateTime.ToUniversalTime();
        }
	}

    public Dictionary<string, string> ToDictionary()
    {
        // Writes the original date string, not dateTime, so a round trip keeps the received text.
        return new Dictionary<string, string> {
            { kStatus, status },
            { kMessage, message },
            { kDate, date },
        };
    }
}
