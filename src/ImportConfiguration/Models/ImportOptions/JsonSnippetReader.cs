/*
 * Loads a JSON object from an assembly's embedded resources. It returns null if the resource is
 * missing and throws `InvalidCastException` if the root is not an object.
 */
using Newtonsoft.Json.Linq;
using System.Reflection;
using Zenlelio.WELVIREL.PiWeb.Serialization.Json;

namespace Zenlelio.WELVIREL.Qdb.Import.ImportConfiguration.Models.ImportOptions;

public static class JsonSnippetReader
{
    public static JObject? ReadEmbeddedResource(Assembly resourceAssembly, string resourceDirectory, string resourceFileName)
    {
        // For example, directory "A.B" and file "x.json" give the resource name "A.B.x.json".
        var jsonResourceFullname = resourceDirectory + "." + resourceFileName;

        using (var stream = resourceAssembly.GetManifestResourceStream(jsonResourceFullname))
        {
            if (stream == null)
                return null;

            return (JObject)JsonSerializationHelper.Deserialize(stream);
        }
    }
}
