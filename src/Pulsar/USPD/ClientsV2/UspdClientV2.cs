/*
 * A synchronous client for a controller's JSON HTTP API: it logs in, keeps the session token, and
 * then reads or writes the configuration, current values, archives and event journals. Each call
 * builds its URL by appending a route prefix from the input or output classes to Uri, blocks on
 * the task with .Result, records the outcome in Status, and passes the body to that class's static
 * DeserializeJSON. CreateSession has to succeed first, because every other call copies its bearer
 * header into the shared HttpClient defaults before sending. Errors raised inside the try blocks
 * come back as false or null, with Status set to 404 for exceptions wrapped in AggregateException
 * and 500 for any other exception.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Pulsar.USPD.InputV2;
using Pulsar.USPD.OutputV2;

namespace Pulsar.USPD.ClientsV2
{
    public sealed class UspdClientV2
    {
        /// <summary>
        /// Content type for every POST body sent by this class.
        /// </summary>
        private const string MEDIA_TYPE = "application/json";
        /// <summary>
        /// Null until CreateSession succeeds. Each request method copies it into the client's
        /// default headers, so a call made before a login goes out with no Authorization header.
        /// </summary>
        private AuthenticationHeaderValue authentication;
        /// <summary>
        /// One HttpClient is kept for the object's lifetime, so its DefaultRequestHeaders are
        /// shared by every call.
        /// </summary>
        private readonly HttpClient httpClient;
        /// <summary>
        /// Base address. Every route prefix starts with a slash and is concatenated directly, so
        /// Uri plus "/api/v1/login" forms the login URL.
        /// </summary>
        public string Uri { get; private set; }
        /// <summary>
        /// Outcome of the last call. It holds the received code, replaced by OK on success paths
        /// and by a locally chosen 404 or 500 when an exception is caught.
        /// </summary>
        public HttpStatusCode Status { get; private set; }
        /// <summary>
        /// Session token from the last successful login; it is read only to build authentication.
        /// </summary>
        private string jwt = "";
        /// <summary>
        /// Starts one hour before construction and is reset to the current local time when a login
        /// succeeds, so it tells when the current token was obtained.
        /// </summary>
        public DateTime TimeCreateSesion = DateTime.Now.AddHours(-1);

        /// <summary>
        /// Stores the base address as given; nothing is sent until a method is called.
        /// </summary>
        public UspdClientV2(string uri)
        {
            this.Uri = uri;
            this.httpClient = new HttpClient();
        }

        /// <summary>
        /// Returns true only when the reply is 2xx and its body parses to a non-null object. In
        /// that case the token and header are stored and TimeCreateSesion is set.
        /// </summary>
        public Boolean CreateSession(string username, string password)
        {

            // Json.NET serializes this to an object with "username" and "password"; Prefix is
            // excluded.
            LoginParameters loginParams = new LoginParameters
            {
                Username = username,
                Password = password
            };

            string url = Uri + loginParams.Prefix;
            string parameters = loginParams.ToString();

            try
            {
                // Only the URL is logged, not the body that carries the password.
                log_request?.Invoke(url, null);
                // .Result blocks until the reply arrives. A failed send, such as a refused
                // connection or a timeout, surfaces as an AggregateException and is caught below.
                var response = httpClient.PostAsync(url,
                    new StringContent(parameters,
                                      Encoding.UTF8,
                                      MEDIA_TYPE)).Result;

                Status = response.StatusCode;
                if (response.IsSuccessStatusCode)
                {
                    var result = response.Content.ReadAsStringAsync().Result;
                    log_response?.Invoke("Status = " + response.StatusCode.ToString(), null);
                    // A body without a "session" key still parses to an object, so true is
                    // returned with a null token. Text that is not valid JSON raises
                    // JsonReaderException, which DeserializeJSON does not catch, so it reaches the
                    // general handler and yields 500.
                    var res = ResponseLogin.DeserializeJSON(result);
                    if (res != null)
                    {
                        jwt = res.session;
                        authentication = new AuthenticationHeaderValue("Bearer",jwt );
                        // Normalizes any 2xx code, such as 201, to OK.
                        Status = HttpStatusCode.OK;
                        TimeCreateSesion = DateTime.Now;
                        return true;
                    }
                    else
                    {
                        // Reached when the 2xx body is empty or the literal null. Status keeps the
                        // received code here.
                        log_response?.Invoke("Status = " + response .StatusCode .ToString (),null );
                        return false;
                    }
                }
                else
                {
                    log_response?.Invoke("Status = " + response.StatusCode.ToString(), null);
                    return false;
                }
                    
            }
            catch (AggregateException)
            {//offline
                // 404 is set locally, not received: it marks a request that got no usable
                // response.
                Status = HttpStatusCode.NotFound;
                log_response?.Invoke("Ошибка отправки запроса ", null);
                return false;
            }
            catch (Exception ex)
            {
                // Any other exception, such as unparsable JSON, is reported as 500 with its
                // message logged.
                Status = HttpStatusCode.InternalServerError;
                log_response?.Invoke(@"Исключение " + ex.Message, null);
                return false;
            }
        }

        /// <summary>
        /// Передача конфигурации
        /// </summary>
        /// <param name="struct_s"></param>
        /// <returns></returns>
        public HttpStatusCode SetStruct(string struct_s)
        {
            // Has to run before the send so that the POST carries the token from CreateSession.
            httpClient.DefaultRequestHeaders.Authorization = authentication;

            string url = Uri + ResponseStruct.Prefix;
            try
            {
                // The text is sent verbatim, so the caller supplies the JSON, for example from
                // StructObject.ToString.
                string parameters = struct_s;
                log_request?.Invoke(url + " POST " + parameters, null);
                var response = httpClient.PostAsync(url,
                    new StringContent(parameters,
                                      Encoding.UTF8,
                                      MEDIA_TYPE)).Result;
                Status = response.StatusCode;
                if (response.IsSuccessStatusCode)
                {
                    // The reply body is only logged; the caller receives just the status.
                    var result = response.Content.ReadAsStringAsync().Result;
                    log_response?.Invoke(result, null);
                    Status = HttpStatusCode.OK;
                    return Status;
                }
                else 
                {
                    log_response?.Invoke("Ошибка " + Status.ToString(), null);
                    return Status;
                }
            }
            catch (AggregateException)
            {//offline
                Status = HttpStatusCode.NotFound;
                log_response?.Invoke("Ошибка отправки запроса ", null);
                return Status ;
            }
            catch (Exception)
            {
                Status = HttpStatusCode.InternalServerError;
                log_response?.Invoke("Ошибка " + Status.ToString(), null);
                return Status;
            }
        }

        public StructObject GetStruct()
        {
            // Sets the bearer header on the shared defaults before the GET, as every request
            // method here does.
            httpClient.DefaultRequestHeaders.Authorization = authentication;

            string url = Uri + ResponseStruct.Prefix;
            try
            {
                log_request?.Invoke(url, null);
                var response = httpClient.GetAsync(url).Result;

                Status = response.StatusCode;
                if (response.IsSuccessStatusCode)
                {
                    var resopnse = response.Content.ReadAsStringAsync().Result;
                    log_response?.Invoke(resopnse, null);
                    // Can be null when the JSON shape does not match, while Status is still set to
                    // OK.
                    var data = ResponseStruct.DeserializeJSON(resopnse);
                    Status = HttpStatusCode.OK;
                    return data;
                }
                else
                {
                    // Every non-success code is reported as BadRequest, so a received 401 shows up
                    // in Status as 400.
                    Status = HttpStatusCode.BadRequest;
                    log_response?.Invoke("Ошибка " + Status.ToString(), null);
                    return null;
                }
            }
            catch (AggregateException)
            {//offline
                Status = HttpStatusCode.NotFound;
                log_response?.Invoke("Ошибка отправки запроса ", null);
                return null;
            }
            catch (Exception)
            {
                Status = HttpStatusCode.InternalServerError;
                log_response?.Invoke("Ошибка " + Status.ToString(), null);
                return null;
            }
        }


        public ResponseCurrent.CurrentData[] Current(String device_id, String[] parameters)
        {
            httpClient.DefaultRequestHeaders.Authorization = authentication;
            // Parameter names are joined with commas into one path segment: device "7" with
            // {"a","b"} gives prefix + "7/a,b". The URL is built before the try, so a null
            // parameters array throws ArgumentNullException to the caller.
            string url = Uri + ResponseCurrent.Prefix + device_id + "/" + string.Join(",", parameters);
            try
            { 
                log_request?.Invoke(url, null );
                var response = httpClient.GetAsync(url).Result; 
                Status = response.StatusCode;
                if (response.IsSuccessStatusCode)
                {
                    var result = response.Content.ReadAsStringAsync().Result;
                    log_response?.Invoke(result,null);
                    // Parses an array of readings; null when the shape does not match.
                    var data = ResponseCurrent.DeserializeJSON(result);
                    Status = HttpStatusCode.OK;
                    return data;
                }
                else
                {
                    log_response?.Invoke("Ошибка " + Status.ToString(), null);
                    return null;
                }
            }
            catch (AggregateException)
            {//offline
                Status = HttpStatusCode.NotFound;
                log_response?.Invoke("Ошибка отправки запроса ", null);
                return null;
            }
            catch (Exception)
            {
                Status = HttpStatusCode.InternalServerError;
                log_response?.Invoke("Ошибка " + Status.ToString(), null);
                return null;
            }
        }

        public ResponseCurrent.CurrentData SetCurrent(String device_id, String parameter, object val)
        {
            httpClient.DefaultRequestHeaders.Authorization = authentication;
            // The type is qualified with its namespace because, inside this class, the bare name
            // SetCurrent refers to this method.
            string url = Uri + InputV2.SetCurrent.Prefix + device_id + "/" + parameter;
            try
            {
                InputV2.SetCurrent setCurrent = new InputV2.SetCurrent();
                // Chooses the value text and type tag. A null val throws NullReferenceException
                // here, which the general handler turns into 500 and null.
                setCurrent.SetValue(val);

                string parameters = setCurrent.ToString();
                log_request?.Invoke(url + " POST " + parameters, null);
                var response = httpClient.PostAsync(url,
                    new StringContent(parameters,
                                      Encoding.UTF8,
                                      MEDIA_TYPE)).Result;
                Status = response.StatusCode;
                if (response.IsSuccessStatusCode)
                {
                    var result = response.Content.ReadAsStringAsync().Result;
                    log_response?.Invoke(result, null);
                    // A write reply is parsed as a single reading, not an array.
                    var data = ResponseCurrent.CurrentData .DeserializeJSON(result);
                    Status = HttpStatusCode.OK;
                    return data;
                }
                else 
                {
                    log_response?.Invoke("Ошибка " + Status.ToString(), null);
                    return null;
                }
            }
            catch (AggregateException)
            {//offline
                Status = HttpStatusCode.NotFound;
                log_response?.Invoke("Ошибка отправки запроса ", null);
                return null;
            }
            catch (Exception)
            {
                Status = HttpStatusCode.InternalServerError;
                log_response?.Invoke("Ошибка " + Status.ToString(), null);
                return null;
            }
        }

        /// <summary>
        /// архивы
        /// </summary>
        /// <param name="device_id"></param>
        /// <param name="parameter"></param>
        /// <param name="archive_type"></param>
        /// <param name="start_date"></param>
        /// <param name="end_date"></param>
        /// <returns></returns>
        public ResponseArhiv.Arhiv Archive(String device_id, String parameter, Int32 archive_type, DateTime start_date, DateTime end_date)
        {
            httpClient.DefaultRequestHeaders.Authorization = authentication;
            // Path order is archive type, device, parameter, start and end, with archive_type
            // written in decimal, so DayArhiv gives "4/". The URL is built outside the try.
            string url = Uri + ResponseArhiv.Prefix + archive_type + "/" + device_id + "/" + parameter + "/" +
                    start_date.ToString(ResponseArhiv.UspdDateTimeFormat.format) + "/" + end_date.ToString(ResponseArhiv.UspdDateTimeFormat.format);
            try
            {
                log_request?.Invoke(url, null);
                var response = httpClient.GetAsync(url).Result; 
                Status = response.StatusCode;

                // Only exactly 200 counts as success; another 2xx such as 204 falls to default and
                // returns null.
                switch (Status)
                {
                    case HttpStatusCode.OK:
                        var result = response.Content.ReadAsStringAsync().Result;
                        log_response?.Invoke(result, null);
                        // Returns null when the shape does not match, even though Status stays OK.
                        return ResponseArhiv.DeserializeJSON(result);

                    case HttpStatusCode.Unauthorized:
                        log_response?.Invoke("Ошибка авторизации", null);
                        return null;
                    default:
                        log_response?.Invoke("Не известная ошибка " + Status.ToString(), null);
                        return null;
                }
            }
            catch (AggregateException)
            {//offline
                Status = HttpStatusCode.NotFound;
                log_response?.Invoke("Ошибка отправки запроса ", null);
                return null;
            }
            catch (Exception ex)
            {
                Status = HttpStatusCode.InternalServerError;
                log_response?.Invoke(@"Ошибка, исключение " + ex.Message, null);
                return null;
            }
        }

        /// <summary>
        /// журналы событий
        /// </summary>
        /// <param name="device_id"></param>
        /// <param name="start_date"></param>
        /// <param name="JID"></param>
        /// <returns></returns>
        public ResponseEvent.EventData Event(String device_id, DateTime start_date, Int32 JID)
        {
            httpClient.DefaultRequestHeaders.Authorization = authentication;
            // Path order is device, journal id and start time; no end time is sent.
            string url = Uri + ResponseEvent.Prefix + device_id + "/" + JID + "/" +
                    start_date.ToString(ResponseEvent.UspdDateTimeFormat.format);
            try
            {
                log_request?.Invoke(url, null);
                var response = httpClient.GetAsync(url).Result; 
                Status = response.StatusCode;

                // Same dispatch as Archive: 200 parses, 401 and every other code log and return
                // null.
                switch (Status)
                {
                    case HttpStatusCode.OK:
                        var result = response.Content.ReadAsStringAsync().Result;
                        log_response?.Invoke(result, null);
                        var data = ResponseEvent.DeserializeJSON(result);
                        Status = HttpStatusCode.OK;
                        return data;

                    case HttpStatusCode.Unauthorized:
                        log_response?.Invoke("Ошибка авторизации", null);
                        return null;
                    default:
                        log_response?.Invoke("Не известная ошибка " + Status.ToString(), null);
                        return null;
                }
            }
            catch (AggregateException) 
            {//offline
                Status = HttpStatusCode.NotFound;
                log_response?.Invoke("Ошибка отправки запроса ", null);
                return null;
            }
            catch (Exception ex)
            {
                Status = HttpStatusCode.InternalServerError;
                log_response?.Invoke(@"Ошибка, исключение " + ex.Message, null);
                return null;
            }
        }

        /// <summary>
        /// Both hooks are invoked with the message text as sender and null event args. Unset hooks
        /// are skipped by the null-conditional call.
        /// </summary>
        public EventHandler log_request { get; set; }
        public EventHandler log_response { get; set; }
    }
}
