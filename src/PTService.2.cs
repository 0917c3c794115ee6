using Newtonsoft.Json;
using PelriRia.Models;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;

namespace PelriRia
{
	public class ServiceException : Exception
	{
		public int Code { get; set; }

		public ServiceException(int code, string message): base(message)
		{
			Code = code;
		}

		public ServiceException(int code) { this.Code = code; }
	}

	public class PTService
	{
		private HttpClient client = new HttpClient();
		public bool LoggedOn { get; set; }

		public PTService ( )
		{
			LoggedOn = false;
			client.BaseAddress = new Uri(Endpoints.Base);

			client.DefaultRequestHeaders.Accept.Clear();
			client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
		}

		public async Task<bool> TryLogin(LogonData data)
		{
			var body = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
			HttpResponseMessage response = await client.PostAsync(Endpoints.Logon, body);
			LoggedOn = response.IsSuccessStatusCode;
			return response.IsSuccessStatusCode;
		}

		public async Task<CheckpointData> GetInfo()
		{
			HttpResponseMessage response = await client.GetAsync(Endpoints.CheckpointInfo);

			response.EnsureSuccessStatusCode();
			LoggedOn = true;

			string content = await response.Content.ReadAsStringAsync();
			CheckpointData retval = JsonConvert.DeserializeObject<CheckpointData>(content);

			return retval;
		}

		public async Task<ScanResultMessage> ValidateCode (ScanData data)
		{
			var body = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
			HttpResponseMessage response = await client.PostAsync(Endpoints.Validate, body);
			switch (response.StatusCode) {
				case System.Net.HttpStatusCode.OK:
					string content = await response.Content.ReadAsStringAsync();
					ScanResultMessage message = JsonConvert.DeserializeObject<ScanResultMessage>(content);
					return message;
			}

			return new ScanResultMessage
			{
				result = EAccessResult.ServiceError,
				message = "Communicatie verstoord"
			};
		}

		public async Task<bool> SetCheckpoint(LogonData data)
		{
			var body = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json");
			HttpResponseMessage response = await client.PostAsync(Endpoints.Checkpoint, body);

			response.EnsureSuccessStatusCode();
			if (!response.IsSuccessStatusCode)
				return false;
			string content = await response.Content.ReadAsStringAsync();
			bool retval = bool.Parse(content);

			return retval;
		}
	}
}
