/*
 * Holds a helper that writes an object to a stream as the UTF-8 bytes of its Unity JSON form.
 */
using System.Text;
using UnityEngine;

public class NetworkingConfig : MonoBehaviour
{
    void Start()
    {
        registerCustomSerializers();
    }

    private void registerCustomSerializers()
    {
    }
    
    private static void ChunkedByteSerializer(System.IO.Stream stream, object instance)
    {
        var bytes = Encoding.UTF8.GetBytes(JsonUtility.ToJson(instance));

        stream.Write(bytes, 0, bytes.Length);
    }
}
