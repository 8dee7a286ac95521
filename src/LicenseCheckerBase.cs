using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The licence server's answer to a check: whether the ID and key hold, with what they grant, or
/// the server's message when they don't.
/// </summary>
public class LicenseCheckResponse
{
	public bool Success;
	public string Message;
	public LicenseFeatures Features;
	public DateTime? ExpirationDate;
	public DateTime? DlcExpirationDate;
}

public interface ILicenseChecker
{
	Task<LicenseCheckResponse> Check(string id, string key);
}

/// <summary>
/// Checks a licence ID and key online: the check URL answers whether they hold; only then is the
/// licence stored (UpdateUserData), and the confirm URL is told that it was, so the server counts
/// the activation. Any failure on the way comes back as a response without Success and stores
/// nothing further.
/// </summary>
public abstract class LicenseCheckerBase : ILicenseChecker
{
	public abstract string WebserverCheckURL { get; }
	public abstract string WebserverConfirmURL { get; }
	public abstract string LanguageZone { get; }
	public abstract int VersionAsInt { get; }
	public abstract string VersionAsString { get; }
	public abstract string GetVersionAsString(int version);

	protected abstract bool UpdateUserData(string id, string key, LicenseCheckResponse response);

	public async Task<LicenseCheckResponse> Check(string id, string key)
	{
		LicenseCheckResponse response = await Post(WebserverCheckURL, id, key);
		if (!response.Success)
			return response;
		if (!UpdateUserData(id, key, response))
			return new LicenseCheckResponse { Message = "The licence couldn't be saved on this device." };
		LicenseCheckResponse confirmation = await Post(WebserverConfirmURL, id, key);
		return confirmation.Success ? response : confirmation;
	}

	private async Task<LicenseCheckResponse> Post(string url, string id, string key)
	{
		var form = new Dictionary<string, string>
		{
			{ "id", id },
			{ "key", key },
			{ "version", VersionAsInt.ToString() },
			{ "version_string", VersionAsString },
			{ "language", LanguageZone }
		};
		using (UnityWebRequest request = UnityWebRequest.Post(url, form))
		{
			await request.SendWebRequest();
			if (request.isNetworkError)
				return new LicenseCheckResponse { Message = request.error };
			LicenseCheckResponse response = null;
			try
			{
				response = JsonConvert.DeserializeObject<LicenseCheckResponse>(request.downloadHandler.text ?? "");
			}
			catch (JsonException e)
			{
				Debug.LogWarning("Licence check: unreadable answer from " + url + ": " + e.Message);
			}
			if (response == null)
				return new LicenseCheckResponse { Message = request.error ?? "The licence server gave no answer." };
			// An HTTP error never counts as a success, whatever its body says.
			if (request.isHttpError)
				response.Success = false;
			return response;
		}
	}
}
