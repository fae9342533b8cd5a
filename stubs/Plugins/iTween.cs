// Stand-in for the iTween plug-in (third party, not rebuilt): only iTween.Stop, ending the tweens running on an object.
using UnityEngine;

public class iTween : MonoBehaviour
{
    public static void Stop(GameObject target)
    {
        foreach (iTween tween in target.GetComponents<iTween>())
        {
            Destroy(tween);
        }
    }
}
