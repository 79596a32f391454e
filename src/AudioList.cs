/*
 * Keeps a named, typed set of AudioData entries together with a pool of AudioTemplate clones made
 * from one prefab. GetRandomData picks an entry at random, and its second form skips entries held
 * in a caller-kept exclusion list. GetTemplate hands back the first pooled template that is not
 * playing, or instantiates and pools a new one under the given parent. GetCollapsedTemplate finds
 * a template still playing the same data that is younger than that data's collapseTime.
 * AudioTemplateList only pairs a type with a list of templates.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class AudioList{
    public List<AudioData> audioList = new List<AudioData>();
    public string name;
    public List<AudioTemplate> pool = new List<AudioTemplate>();
    public AudioType type;
    public AudioTemplate audioTemplatePrefab;
    public AudioData GetRandomData()
    {
        if (audioList.Count == 0) return null;

        return audioList[UnityEngine.Random.Range(0, audioList.Count)];
    }
    /// <summary>
    /// This method will clear  'exceptList' if count of 'exceptList' is equals count of 'audioList'
    /// </summary>
    /// <param name="exceptList"></param>
    /// <returns></returns>
    public AudioData GetRandomData(ref List<AudioData> exceptList)
    {
        if (audioList.Count == 0) return null;
        // When every entry is excluded, the list is reset but keeps its last item, so the same
        // entry is not picked twice in a row; e.g. with A, B and C excluded in that order, the
        // list becomes [C] and the pick is A or B.
        if(exceptList.Count == audioList.Count)
        {
            if (audioList.Count == 1) exceptList.Clear();
            else
            {
                //clear, but save last data
                var lastData = exceptList[exceptList.Count - 1];
                exceptList.Clear();
                exceptList.Add(lastData);
            }
        }

        List<AudioData> availableList = new List<AudioData>();
        for(int i = 0; i < audioList.Count; i++)
        {
            if(!exceptList.Contains(audioList[i]))
                availableList.Add(audioList[i]);
        }

        // The picked entry is not added to exceptList; recording it is left to the caller.
        return availableList[UnityEngine.Random.Range(0, availableList.Count)];
    }
    public AudioTemplate GetTemplate(Transform parent)
    {
        for(int i = 0; i < pool.Count; i++)
        {
            // Pool order decides which idle template is reused, and IsPlaying counts looping
            // sources as busy.
            if (!pool[i].IsPlaying) return pool[i];
        }
        AudioTemplate new_template = GameObject.Instantiate(audioTemplatePrefab, parent);

        // The clone keeps a link to its prefab so SetupMaxDistance and SetupVolumeRollof can
        // restore the prefab's values.
        new_template.originalTemplate = audioTemplatePrefab;
        pool.Add(new_template);

        return new_template;
    }

    public AudioTemplate GetCollapsedTemplate(AudioData _data)
    {
        for (int i = 0; i < pool.Count; i++)
        {
            // Matches by reference to the same AudioData and only while the template's lifeTime is
            // still under that data's collapseTime.
            if(pool[i].original == _data && pool[i].IsPlaying && pool[i].lifeTime < _data.collapseTime)
            {
                return pool[i];
            }
        }
        return null;
    }
}
[System.Serializable]
public class AudioTemplateList
{
    public AudioType type;
    public List<AudioTemplate> list = new List<AudioTemplate>();
}
