/*
 * Wraps the four calls the pages make to the remote access and membership services, each run
 * synchronously through RestSharp and answered as a pair of success flag and message. Every method
 * starts from a failure pair holding a connection message and replaces it only when the server
 * answers HTTP 200 with a body, which Json.NET deserializes into the same pair type. Base
 * addresses come from environment variables, with fixed defaults when they are unset.
 */
using Microsoft.Extensions.Configuration.UserSecrets;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Net;


namespace SyteNix;

public static class Communications
{
	// The ObvaRex API's addresses: settings, else the facility's servers
	static string AccessApi => Environment.GetEnvironmentVariable("OBVAREX_ACCESS_API") ?? "https://api.obvarex.example:8073";
	static string MemberApi => Environment.GetEnvironmentVariable("OBVAREX_MEMBER_API") ?? "https://mfapi.obvarex.example";

	/// <summary>
	/// Posts the access event, serialized to JSON, to the access API and returns the server's flag
	/// and message.
	/// </summary>
	public static KeyValuePair<bool, string> SendEvent(NewAccessEvent newevent)
	{
		// Default answer kept for any non-200 status or a response without content, so callers
		// always get Key false with a message they can show.
		var results = new KeyValuePair<bool, string>(false, "Problem at contacting the server, please check the Internet connection");
		var client = new RestClient();
		var request = new RestRequest(AccessApi + "/api/syrifen/NewAccessFullRequest", Method.Post);
		request.AddHeader("Content-Type", "application/json");
		request.AddHeader("token", "YOUR_ACCESS_EVENT_TOKEN");
		var body = JsonConvert.SerializeObject(newevent);
		request.AddJsonBody(body);
		var response = client.Execute(request);
		if (response.StatusCode == HttpStatusCode.OK)
		{
			var content = response.Content;
			if (content != null)
			{
				// The body must be JSON that Json.NET reads as a KeyValuePair, with Key and Value
				// properties, e.g. {"Key":true,"Value":"ok"}; text that is not valid JSON makes
				// this throw instead of returning the default.
				results = JsonConvert.DeserializeObject<KeyValuePair<bool, string>>(content);
			}
		}


		return results;
	}

	/// <summary>
	/// Binds an app identifier to a member number with a GET carrying query parameters; InitPage
	/// checks for the failure Value "Membership registered" to detect a number already bound to
	/// another device.
	/// </summary>
	public static KeyValuePair<bool, string> BindAppToMember(string member, string appId)
	{
		var results = new KeyValuePair<bool, string>(false, "Problem at contacting the server, please check the Internet connection");
		var client = new RestClient();
		var request = new RestRequest(MemberApi + "/api/syrifen/BindAppIdtoMember?member=" + member + "&appid=" + appId + "&app=SyriFen", Method.Get);
		request.AddHeader("token", "YOUR_MEMBER_API_TOKEN");
		var response = client.Execute(request);
		if (response.StatusCode == HttpStatusCode.OK)
		{
			var content = response.Content;
			if (content != null)
			{
				results = JsonConvert.DeserializeObject<KeyValuePair<bool, string>>(content);
			}
		}


		return results;
	}

	/// <summary>
	/// Sends member number, app id and tile value to the update-number endpoint; the result is
	/// handled the same way as in the other calls.
	/// </summary>
	public static KeyValuePair<bool, string> EditMembership(string membernumber, string appId, string tile)
	{
		var results = new KeyValuePair<bool, string>(false, "Problem at contacting the server, please check the Internet connection");
		var client = new RestClient();
		var request = new RestRequest(MemberApi + "/api/syrifen/UpdateNumberForAppId?member=" + membernumber + "&appid=" + appId + "&tile=" + tile + "&app=SyriFen", Method.Get);
		request.AddHeader("token", "YOUR_MEMBER_API_TOKEN");
		var response = client.Execute(request);
		if (response.StatusCode == HttpStatusCode.OK)
		{
			var content = response.Content;
			if (content != null)
			{
				results = JsonConvert.DeserializeObject<KeyValuePair<bool, string>>(content);
			}
		}
		return results;
	}
	/// <summary>
	/// Takes the same parameters as EditMembership but targets the update-app-id endpoint; the
	/// interpolated URL gives the same kind of string as the concatenated ones.
	/// </summary>
	public static KeyValuePair<bool, string> EditAppId(string membernumber, string appId, string tile)
	{
		var results = new KeyValuePair<bool, string>(false, "Problem at contacting the server, please check the Internet connection");
		var client = new RestClient();
		var request = new RestRequest($"{MemberApi}/api/syrifen/UpdateAppIdForNumber?member={membernumber}&appid={appId}&app=SyriFen&tile={tile}", Method.Get);
		request.AddHeader("token", "YOUR_MEMBER_API_TOKEN");
		var response = client.Execute(request);
		if (response.StatusCode == HttpStatusCode.OK)
		{
			var content = response.Content;
			if (content != null)
			{
				results = JsonConvert.DeserializeObject<KeyValuePair<bool, string>>(content);
			}
		}
		return results;
	}
}
