/*
 * Builds a list of prefab names for a dropdown from the particle_prefabs array. As a coroutine, it
 * spawns the prefab chosen by index under a card's parent, scaled by a step value, and destroys it
 * after particle_time seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

//カードが動いたときに出すパーティクル　プルダウンの名前はプレハブの名前
public class ParticleManager : MonoBehaviour
{
    public GameObject[] particle_prefabs;
    public float particle_time = 1f; //表示する秒数
    public List<string> dropdown_list { get; private set; }

    private void Awake()
    {
        ParticleNameDropDownFirst();
    }

    public void ParticleNameDropDownFirst()
    {
        dropdown_list = particle_prefabs.Select(p => p.name).ToList();
    }

    //カードの位置に、カードと同じ大きさ(0.5+0.25*段階)で出す　rejectのときは出さない
    public IEnumerator InstanceParticleObjectAndPlay(Vector3 pos, float scale, GameObject card, int number, bool reject)
    {
        // An index outside particle_prefabs, such as -1, ends the coroutine without spawning
        // anything instead of throwing.
        if (reject || number < 0 || number >= particle_prefabs.Length) yield break;
        GameObject obj = Instantiate(particle_prefabs[number], card.transform.parent);
        obj.transform.localPosition = pos;
        // This multiplies the prefab's own scale: step 2 gives 0.5+0.5 = 1x, and step 0 gives
        // 0.5x.
        obj.transform.localScale = obj.transform.localScale * (0.5f + 0.25f * scale);
        yield return new WaitForSeconds(particle_time);
        Destroy(obj);
    }
}
