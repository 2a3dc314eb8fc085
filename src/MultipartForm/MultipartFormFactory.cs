/*
 * A Zenject factory that turns a parameter dictionary into an IMultipartForm.
 */
using System.Collections.Generic;
using Zenject;

namespace MultipartForm
{
    public class MultipartFormFactory : PlaceholderFactory<Dictionary<string, object>, IMultipartForm>
    {
    }
}
