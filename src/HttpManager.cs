using UnityEngine;

/// <summary>
/// XXMain adds this to GameManager when the update ends.
/// </summary>
public class HttpManager : MonoBehaviour
{
}
