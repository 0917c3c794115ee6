/*
 * Wraps a JSON HTTP API for a device: it logs the device on, reads and sets its checkpoint, and
 * submits scanned codes for access checks. Every public call passes a request factory to
 * DoRequest, which turns the HTTP status, connection errors and the server's JSON envelope into
 * one RequestResult. Callers then parse that result's Data into a typed model. The HttpClient and
 * bearer token are shared state: TryLogin sets the token and the Authorization header, and any 401
 * response clears both, so LoggedOn turns false.
 */
using PelriRia.Models;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net;

namespace PelriRia
{
    /// <summary>
    /// Carries the numeric code of a Failed RequestResult, such as -1 for a non-success HTTP
    /// status, -5 when the server cannot be reached, or a code sent by the server.
    /// </summary>
    public class ServiceException : Exception
    {
        public int Code { get; set; }

        public ServiceException(int code, string message): base(message)
        {
            Code = code;
        }

        /// <summary>
        /// Sets only the code and leaves the exception's default message.
        /// </summary>
        public ServiceException(int code) { this.Code = code; }
    }

    public class PTService
    {
        HttpClient client;
        string token;
        public bool LoggedOn => token != null;


        public PTService()
        {
            client = new HttpClient();
            // Reads the base address from the PT_SERVICE_URL environment variable and falls back
            // to a built-in default. Relative paths such as device/getinfo resolve against it,
            // keeping its last segment only if the address ends with a slash.
            client.BaseAddress = new Uri(Environment.GetEnvironmentVariable("PT_SERVICE_URL") ?? "https://ticketing.example/api/");

            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        }

        public async Task<CheckpointData> GetInfo()
        {
            // Any state other than Success, including Failed, yields null rather than an
            // exception.
            RequestResult result = await DoRequest(() => client.GetAsync("device/getinfo"));
            if (result.State == RequestState.Success)
            {

                // Turns the envelope's Data back into text with ToString and parses it a second
                // time into the typed model.
                return JsonConvert.DeserializeObject<CheckpointData>(result.Data.ToString());
            }

            return null;
        }

        public async Task<bool> SetCheckpoint(LogonData data)
        {
            RequestResult result = await DoRequest(() =>
            {
                var dataString = JsonConvert.SerializeObject(data);
                var content = new StringContent(dataString, Encoding.UTF8, "application/json");
                return client.PostAsync("device/setcheckpoint", content);
            });

            if (result.State == RequestState.Success)
            {
                // Counts only a Data value that is already a bool; any other shape of successful
                // reply gives false.
                if (result.Data is bool resultBool)
                {
                    return resultBool;
                }
                else
                {
                    return false;
                }
            }
            else if (result.State == RequestState.Failed)
            {
                throw new ServiceException(result.Code, result.Msg);

            }
            else
            {
                // NotAuth, from a 401 that also dropped the token, gives false instead of
                // throwing.
                return false;
            }


        }

        public async Task<ScanResultMessage> ValidateCode(ScanData data)
        {
            RequestResult result = await DoRequest(() =>
            {
                var dataString = JsonConvert.SerializeObject(data);
                var content = new StringContent(dataString, Encoding.UTF8, "application/json");
                return client.PostAsync("access/scan", content);
            });

            if (result.State == RequestState.Success)
            {
                return JsonConvert.DeserializeObject<ScanResultMessage>(result.Data.ToString());

            }
            else if (result.State == RequestState.Failed)
            {
                throw new ServiceException(result.Code, result.Msg);
            }
            else
            {
                // Reports NotAuth as a normal result with ServiceError rather than as an
                // exception.
                return new ScanResultMessage { result = EAccessResult.ServiceError };
            }

        }


        public async Task<bool> TryLogin(LogonData data)
        {
            RequestResult result = await DoRequest(() =>
            {
                var dataString = JsonConvert.SerializeObject(data);
                var content = new StringContent(dataString, Encoding.UTF8, "application/json");
                return client.PostAsync("device/letmein", content);
            });


            if (result.State == RequestState.Success)
            {

                LoginResult loginResult = JsonConvert.DeserializeObject<LoginResult>(result.Data.ToString());
                if (loginResult == null)
                {
                    return false;
                }
                // Sends this token and header with every later request from the shared client
                // until a 401 in DoRequest clears them.
                token = loginResult.accessToken;

                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);

                return true;




            }

            else if (result.State == RequestState.Failed)
            {
                throw new ServiceException(result.Code, result.Msg);
            }
            else
            {
                return false;
            }

        }


        /// <summary>
        /// Takes a factory rather than a started task so the request begins inside the try. A
        /// connection failure then becomes Failed with code -5, while other exceptions, such as
        /// timeouts or malformed JSON, reach the caller.
        /// </summary>
        private async Task<RequestResult> DoRequest(Func<Task<HttpResponseMessage>> request)
        {

            try
            {


                HttpResponseMessage httpResult = await request();

                // Checks for 401 before IsSuccessStatusCode so it gets its own NotAuth state
                // instead of the generic Failed.
                if (httpResult.StatusCode == HttpStatusCode.Unauthorized)
                {
                    //force new login
                    
                    token = null;
                    client.DefaultRequestHeaders.Authorization = null;
                    return new RequestResult(RequestState.NotAuth, " Please authenticate", 0);

                }

                if (!httpResult.IsSuccessStatusCode)
                {
                    // For example, a 500 response gives Failed with code -1 and a message naming
                    // the status.
                    return new RequestResult(RequestState.Failed, $"Server returned status code {httpResult.StatusCode}", -1);

                }
                string jsonResult = await httpResult.Content.ReadAsStringAsync();


                // Expects a 2xx body to be the server's envelope, whose own State, Code and Msg
                // decide what callers do.
                return JsonConvert.DeserializeObject<RequestResult>(jsonResult);


            }
            catch (HttpRequestException)
            {

                return new RequestResult(RequestState.Failed, "Unable to connect to server", -5);
            }


        }



    }
}
