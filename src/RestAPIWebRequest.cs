using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using PostObjects;

/// <summary>
/// The sending half of the REST client: one HTTP request per RequestObject, and the single post
/// fetch of the feed.
/// </summary>
public partial class RestAPI
{
    private static readonly HttpClient http_client = new HttpClient();

    /// <summary>
    /// Sends the request as it is described: method, JSON body, the session token when
    /// require_auth is set, and multipart form data (the JSON body as its "data" field, then each
    /// file) when files are set. Fills response_data_json, and
    /// request_status with "SUCCESS" on a 2xx answer or the answer's status name otherwise.
    /// Runs off the main thread; a request that cannot be sent throws to the caller.
    /// </summary>
    public async Task<RequestObject> MakeWebRequestProc(RequestObject request_object)
    {
        HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(request_object.request_method), request_object.url);

        if (request_object.require_auth)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Token", this.session_token);
        }

        if (request_object.files != null)
        {
            MultipartFormDataContent form = new MultipartFormDataContent();
            if (!string.IsNullOrEmpty(request_object.string_data))
            {
                form.Add(new StringContent(request_object.string_data, Encoding.UTF8, request_object.content_type), "data");
            }
            if (request_object.files != null)
            {
                foreach (var file_group in request_object.files)
                {
                    foreach (var file in file_group.Value)
                    {
                        form.Add(new ByteArrayContent(await File.ReadAllBytesAsync(file.Value)), file_group.Key, file.Key);
                    }
                }
            }
            request.Content = form;
        }
        else if (request_object.request_method != "GET")
        {
            request.Content = new StringContent(request_object.string_data ?? string.Empty, Encoding.UTF8, request_object.content_type);
        }

        HttpResponseMessage response = await http_client.SendAsync(request);

        request_object.response_data_json = await response.Content.ReadAsStringAsync();
        request_object.request_status = response.IsSuccessStatusCode ? "SUCCESS" : response.StatusCode.ToString();

        return request_object;
    }

    /// <summary>
    /// Fetches one post by its slug and builds it as every server post is built. Returns null on
    /// failure, or when the post is already in the world.
    /// </summary>
    public async Task<PostObject> GetPost(string slug)
    {
        PostObject post_object = null;
        try
        {
            RequestObject post_request = new RequestObject();
            post_request.url = string.Format(this.base_url + "/api/posts/post/post_{0}/", slug);
            post_request.request_method = "GET";
            post_request.require_auth = true;

            RequestObject post = await this.MakeWebRequest<PostObjectData>(post_request);

            if (post.request_status == "SUCCESS")
            {
                post_object = await PostCreate.Instance.CreatePostsFromServer(post.response_data_object as PostObjectData);
            }
        }
        catch (Exception ex)
        {
            post_object = null;
        }

        return post_object;
    }
}
