/*
 * Posts a JSON body to the processing service at settings.ProcessingUrl plus method, with a bearer
 * token, and returns the response text. Success is true only for HTTP 200 with a readable stream.
 * A connection failure and an unsupported address map to fixed error constants, an HTTP error
 * status goes into ErrorCode with the exception message kept, and any other failure keeps its
 * message.
 */
using System;
using System.IO;
using System.Net;
using Talneren.Loyalty.BpmOnline.Services.Settings;

namespace Talneren.Loyalty.BpmOnline.Services.PromotionTesting
{
    public class ProcessingRequestService : IProcessingRequestService
    {
        public ProcessingResponse Send(ProcessingSettings settings, String body, String method)
        {
            // Success starts false, so a response that throws nothing but is not 200 returns false
            // with no error text.
            var response = new ProcessingResponse()
            {
                Success = false
            };

            try
            {
                // The URL is plain string concatenation, so ProcessingUrl must already end with
                // whatever separator method needs.
                var httpRequest = (HttpWebRequest) WebRequest.Create(new Uri(settings.ProcessingUrl + method));
                httpRequest.Method = "POST";
                httpRequest.ContentType = "application/json";
                httpRequest.Headers["Authorization"] = "Bearer " + settings.AuthToken;
                httpRequest.PreAuthenticate = true;

                // Disposing the writer closes the request stream, which must happen before
                // GetResponse sends the request.
                using (var streamWriter = new StreamWriter(httpRequest.GetRequestStream()))
                {
                    streamWriter.Write(body);
                    streamWriter.Flush();
                }

                using (var httpResponse = (HttpWebResponse) httpRequest.GetResponse())
                {
                    // HttpWebRequest throws for 4xx and 5xx statuses, so only other non-200
                    // statuses, such as 204, reach this check and leave Success false.
                    if (httpResponse.StatusCode == HttpStatusCode.OK)
                    {
                        using (var stream = httpResponse.GetResponseStream())
                        {
                            if (stream != null)
                            {
                                using (var streamReader = new StreamReader(stream))
                                {
                                    response.Success = true;
                                    response.Data = streamReader.ReadToEnd();
                                }
                            }
                        }
                    }
                }
            }
            catch (WebException ex)
            {
                response.Success = false;
                response.Error = ex.Message;

                // Every status other than these two keeps ex.Message as the error text.
                switch (ex.Status)
                {
                    case WebExceptionStatus.ConnectFailure:
                        response.Error = Constants.PromotionTestingError.ConnectFailure;
                        break;

                    case WebExceptionStatus.ProtocolError:
                        // For ProtocolError the status code is taken from ex.Response, and Error
                        // keeps the exception message.
                        var httpWebResponse = (HttpWebResponse) ex.Response;
                        response.ErrorCode = httpWebResponse.StatusCode;
                        break;
                }
            }
            catch (NotSupportedException)
            {
                // WebRequest.Create throws NotSupportedException for an unknown URI scheme; a
                // malformed URL throws UriFormatException from new Uri instead and falls to the
                // general catch.
                response.Success = false;
                response.Error = Constants.PromotionTestingError.IncorrectProcessingAddress;
            }
            catch (Exception e)
            {
                response.Success = false;
                response.Error = e.Message;
            }

            return response;
        }
    }
}
