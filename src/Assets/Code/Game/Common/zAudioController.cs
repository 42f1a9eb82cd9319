/*
 * Plays sound effects and music from inspector-edited templates, grouped into categories and
 * looked up by audio ID. OnEnable indexes every template whose clips all exist into a dictionary
 * and gives each one an empty pool. _Play checks pause state, the instance cap and the minimum
 * spacing, then reuses an idle pooled zAudioItem or builds a new one, resets it, plays it and
 * appends it to the pool. Each zAudioItem owns one AudioSource per sub-item. Fades and volume
 * envelopes reach the controller as events, and FadeProcessor advances them until none remain.
 * Music is held apart in m_currentlyPlayingMusic and is never pooled; the static methods forward
 * to the singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;

[Serializable]
public class zAudioController : MonoBehaviour
{
    // SINGLETON/SHORTCUT:
    public static zAudioController instance;

    // GLOBALS:
    static private readonly string ms_sSFXVolumeExposedParameterName = "SfxVolume";
    static private readonly string ms_sMasterVolumexExposedParameterName = "MusicVolume";
    /// <summary>
    /// Turns semitones into a playback rate as 2^(semitones/12): +12 gives 2.0, -12 gives 0.5 and
    /// +7 gives about 1.498.
    /// </summary>
    static private readonly float ms_fRecipOctaveSteps = 1f / 12f; // 1 octave = 12 halfsteps
    /// <summary>
    /// Feeds only the random delays in _PlayBatch; zAudioItem keeps its own generator for volume,
    /// pitch and Random pick mode.
    /// </summary>
    static private readonly System.Random ms_Rnd = new System.Random();

	// MAIN TYPE DEFINTIONS:
    public enum PickSubItemMode
    {
        Disabled,
        Random,
        Sequence,
        AllSimultaneously
    }

    /// <summary>
    /// MusicPaused pauses only the current music. AllPaused also makes _Play refuse new items whose
    /// template does not set m_ignoresPause. _PlayMusic returns to Playing from either state.
    /// </summary>
    public enum PlayState
    {
        MusicPaused,
        AllPaused,
        Playing
    };

    /// <summary>
    /// Chooses the mixer group in _Play; _PlayMusic always uses the music group, whatever the
    /// template says.
    /// </summary>
    public enum AudioGroup
    {
        SFX,
        Music,
    }
    /// <summary>
    /// Raised by zAudioItem.Stop when a fade-out begins; OnAudioFadeOutEvent puts the item into
    /// m_FadeOutSet so FadeProcessor can drive it.
    /// </summary>
    public class zAudioFadeOutEvent : ZGameEvent
    {
        public readonly zAudioItem m_audioItem;
        public zAudioFadeOutEvent(zAudioItem audioItem)
        {
            m_audioItem = audioItem;
        }
    }

    [Serializable]
    public class zAudioSubItemTemplate
    {
        public AudioClip m_audioClip;
        [Range(0, 1)]
        public float m_volume = 1;
        [Range(0, 1)]
        public float m_randomVolumePercent = 0;
        [Range(-60, 60)]
        public int m_pitch = 0;
        [Range(-60, 60)]
        public int m_randomPitch = 0;
        [Range(-1, 1)]
        public float m_pan = 0;
        /// <summary>
        /// Fade lengths in seconds. Either one being nonzero makes PlaySubItem build an amplitude
        /// envelope.
        /// </summary>
        public float m_fadeInTime = 0;
        public float m_fadeOutTime = 0;
        /// <summary>
        /// Clip position in seconds where playback starts, added to the caller's startTime.
        /// </summary>
        public float m_startTime = 0;
        /// <summary>
        /// Clip position where a scheduled end is set; 0 means the clip plays to its natural end.
        /// </summary>
        public float m_stopTime = 0;
        public zAudioSubItemTemplate ()
        { }

        public zAudioSubItemTemplate (AudioClip audioClip) 
        {
            m_audioClip = audioClip;
        }

        public zAudioSubItemTemplate(AudioClip audioClip, float volume, float randomVolumePercent, int pitch, int randomPitch, float pan, float fadeInTime, float fadeOutTime, float startTime, float stopTime)
        {
            m_audioClip = audioClip;
            m_volume = volume;
            m_randomVolumePercent = randomVolumePercent;
            m_pitch = pitch;
            m_randomPitch = randomPitch;
            m_pan = pan;
            m_fadeInTime = fadeInTime;
            m_fadeOutTime = fadeOutTime;
            m_startTime = startTime;
            m_stopTime = stopTime;

        }
    }

    [Serializable]
    public class zAudioItemTemplate
    {
        public string m_audioID;
        public AudioGroup m_audioGroup = AudioGroup.SFX;
        public float m_volume = 1;
        /// <summary>
        /// 0 turns off the concurrency cap in _Play; a positive value refuses a new play once that
        /// many of the newest pooled items are still playing.
        /// </summary>
        public int m_maxInstanceCount = 0;
        /// <summary>
        /// Seconds of DSP time that must pass after the newest pooled item's scheduled start; 0 or
        /// less turns the check off.
        /// </summary>
        public float m_minTimeBetweenPlay = 0.1f;
        /// <summary>
        /// When false, the item's AudioSource objects get DontDestroyOnLoad, and StopOnSceneChange
        /// leaves their pool, fades and envelopes alone.
        /// </summary>
        public bool m_stopWhenSceneLoads = true;
        public bool m_loop = false;
        public bool m_ignoresPause = false;
		public PickSubItemMode m_pickSubItemMode = PickSubItemMode.AllSimultaneously;
        public List<zAudioSubItemTemplate> m_audioSubItemTemplates;
        /// <summary>
        /// Cursor kept on the template, not on the item, so Sequence mode keeps advancing across
        /// every pooled instance of this ID.
        /// </summary>
        private int nPickSubItemIndex = 0;
        public zAudioItemTemplate ()
        { }
        public zAudioItemTemplate(string audioID, AudioGroup audioGroup, float volume, int maxInstanceCount, float minTimeBetweenPlay, bool stopWhenSceneLoads, bool loop, PickSubItemMode pickSubItemMode, List<zAudioSubItemTemplate> audioSubItemTemplates)
        {
            m_audioID = audioID;
            m_audioGroup = audioGroup;
            m_maxInstanceCount = maxInstanceCount;
            m_minTimeBetweenPlay = minTimeBetweenPlay;
            m_stopWhenSceneLoads = stopWhenSceneLoads;
            m_loop = loop;
            m_volume = volume;
            m_audioSubItemTemplates = audioSubItemTemplates;
            m_pickSubItemMode = pickSubItemMode;
        }
        /// <summary>
        /// Starts with an empty sub-item list, so OnEnable accepts the template (no null clips),
        /// but Play has nothing to start and NextSubItemIndex would divide by zero.
        /// </summary>
        public zAudioItemTemplate (string audioID) 
        {
            m_audioID = audioID;
            m_audioSubItemTemplates = new List<zAudioController.zAudioSubItemTemplate>();
        }

        /// <summary>
        /// Returns the current cursor, then wraps it forward: with 3 sub-items the calls give 0, 1,
        /// 2, 0, 1, and so on.
        /// </summary>
        public int NextSubItemIndex()
        {
            var iRet = nPickSubItemIndex; 
            nPickSubItemIndex = (nPickSubItemIndex + 1) % m_audioSubItemTemplates.Count;
            return iRet;
        }
    }

    [Serializable]
    public class zAudioCategory 
    {
        public AudioGroup m_audioGroup;
        public string m_categoryID;
        public List<zAudioItemTemplate> m_audioItemTemplates;
        /// <summary>
        /// The category ID is just the group's enum name, for example "SFX".
        /// </summary>
        public zAudioCategory(AudioGroup audioGroup)
        {
            m_audioGroup = audioGroup;
            m_categoryID = audioGroup.ToString();
            m_audioItemTemplates = new List<zAudioItemTemplate>();
        }
    }

    [Serializable]
    public class CurrentInspectorSelection
    {
        public int currentCategoryIndex;
        public int currentItemIndex;
        public int currentSubitemIndex;
    }
	
    /// <summary>
    /// One playable instance of a template. m_audioSources and m_audioSubItemTemplates are parallel
    /// lists, so index i of one always matches index i of the other; the whole class relies on
    /// this.
    /// </summary>
    public class zAudioItem
    {
        static private readonly System.Random ms_Rnd = new System.Random();

        /// <summary>
        /// Each public property can be read by anyone but is set only inside this class.
        /// </summary>
        public string m_audioID { get; private set; }
        public AudioGroup m_audioGroup { get; private set; }
        public float m_audioItemTemplateVolume { get; private set; }
        public float m_faderVolume { get; private set; }
        public bool m_loop { get; private set; }
        public List<AudioSource> m_audioSources { get; private set; }
        public List<zAudioSubItemTemplate> m_audioSubItemTemplates { get; private set; }
        // FADE OUT SUPPORT:
        public float m_fFadeOutLength { get; private set; }
        public double m_dFadeOutStart { get; private set; }
        public double m_dFadeOutEnd { get; private set; }
        public List<float> m_fPreFadeVolumes { get; private set; }        
        /// <summary>
        /// DSP time of the most recently scheduled sub-item start, delay included; _Play reads it
        /// from the pool's newest item to enforce m_minTimeBetweenPlay.
        /// </summary>
        public double m_dStartTime { get; private set; }
        public zAudioItemTemplate m_audioItemTemplate { get; private set; }
        public bool m_isFadingOut { get; private set; }
        
        /// <summary>
        /// Filled by PlaySubItem and handed to the controller in an event from Play. The handler
        /// copies the entries with AddRange, so clearing this list at the next Play does not drop
        /// processors already handed over.
        /// </summary>
        private List<zAudioSubItemAmpEnvProcessor> m_subItemAmpEnvProcessors = new List<zAudioSubItemAmpEnvProcessor>();
        private int m_numSubItems;
        private PickSubItemMode m_pickSubItemMode;
        private bool m_destroyAfterFade;

        /// <summary>
        /// Creates one child GameObject with an AudioSource for each sub-item template, named
        /// "ID:clipName", so a null clip would throw here; OnEnable keeps such templates out of the
        /// dictionary that feeds this constructor.
        /// </summary>
        public zAudioItem(Transform parent, string audioID, AudioMixerGroup audioMixerGroup, zAudioItemTemplate audioItemTemplate, List<zAudioSubItemTemplate> audioSubItemTemplates)
        {
            m_audioID = audioID;
            m_audioGroup = audioItemTemplate.m_audioGroup;
            m_audioItemTemplateVolume = audioItemTemplate.m_volume;
            m_faderVolume = 1;
            m_loop = audioItemTemplate.m_loop;
            m_audioItemTemplate = audioItemTemplate;
            m_audioSubItemTemplates = audioSubItemTemplates;
            m_pickSubItemMode = m_audioItemTemplate.m_pickSubItemMode;
            m_numSubItems = m_audioSubItemTemplates.Count;
            
            m_audioSources = audioSubItemTemplates.Select(audioSubItemTemplate =>
            {
                GameObject gameObject = new GameObject();
                gameObject.transform.parent = parent;
                gameObject.name = audioID + ":" + audioSubItemTemplate.m_audioClip.name;
                if (!audioItemTemplate.m_stopWhenSceneLoads)
                {
                    DontDestroyOnLoad(gameObject);
                }
                AudioSource audioSource = gameObject.AddComponent<AudioSource>();
                audioSource.clip = audioSubItemTemplate.m_audioClip;
                audioSource.outputAudioMixerGroup = audioMixerGroup;
                // The loop flag and pan are fixed at creation; volume and pitch are set later by
                // Reset.
                audioSource.loop = m_loop;
                audioSource.panStereo = audioSubItemTemplate.m_pan;
                return audioSource;
            }).ToList();
        }

        /// <summary>
        /// True if any source is playing; an item with no sources, for example after
        /// StopAndDestroy, reports false.
        /// </summary>
        public bool IsPlaying()
        {
            bool bRet = false;
            for (int i = 0; i < m_audioSources.Count; i++)
            {
				if (m_audioSources [i].isPlaying)
				{
                    bRet = true;
                    break;
                }
            }
            return bRet;
        }
        /// <summary>
        /// Called on each FadeProcessor pass. Each source still playing above zero volume moves
        /// linearly from its pre-fade volume toward 0 by elapsed/length. With length 0.4 and 0.1 s
        /// elapsed, volume is 75% of the start. Mathf.Lerp clamps, so past the end volume is 0, and
        /// the next pass counts the source as done.
        /// </summary>
        public bool FadeOut()
        {
            bool finished = true;
            for (int i = 0; i < m_audioSources.Count; i++)
            {
                AudioSource audioSource = m_audioSources[i];
                if (audioSource != null && audioSource.isPlaying && audioSource.volume > 0)
                {
                    // Indexed by position, matching the snapshot Stop took in the same source
                    // order.
                    float value = m_fPreFadeVolumes[i];
                    float delta = (float)(AudioSettings.dspTime - m_dFadeOutStart) / m_fFadeOutLength;
                    audioSource.volume = Mathf.Lerp(value, 0, delta);
                    finished = false;
                }
            }

            // Once nothing is left fading, the item is destroyed if asked, or else its sources are
            // stopped but kept for reuse; returning true lets FadeProcessor remove it from the
            // set.
            if (finished && m_destroyAfterFade)
            {
                StopAndDestroy();
            }
            else if (finished)
            {
                m_audioSources.ForEach(audioSource => { if (audioSource != null) audioSource.Stop(); });
            }
            if (finished)
            {
                m_isFadingOut = false;
            }
            return finished;
        }

        /// <summary>
        /// Schedules one sub-item on the DSP clock so several sources can start together. The
        /// default end time is start plus the full clip length. With m_stopTime 5 and a seek of 1
        /// s, playback lasts 4 s and the end is scheduled at start+4.
        /// </summary>
        private void PlaySubItem(int nSubItemIndex, float delay, float startTime)
        {
            AudioSource audioSource = m_audioSources[nSubItemIndex];

            zAudioController.zAudioSubItemTemplate audioSubItemTemplate = m_audioSubItemTemplates[nSubItemIndex];

            audioSource.time = startTime + audioSubItemTemplate.m_startTime;
            // Overwritten for every sub-item, so in AllSimultaneously mode it holds the last one
            // scheduled; all share the same delay.
            m_dStartTime = AudioSettings.dspTime + delay;
            double dEndTime = m_dStartTime + audioSource.clip.length;
            audioSource.PlayScheduled(m_dStartTime);
            if (audioSubItemTemplate.m_stopTime != 0)
            {
                float playLength = audioSubItemTemplate.m_stopTime - audioSource.time;
                dEndTime = m_dStartTime + playLength;
                audioSource.SetScheduledEndTime(dEndTime);
            }

            if (audioSubItemTemplate.m_fadeInTime != 0 || audioSubItemTemplate.m_fadeOutTime != 0)
            {
                float startVolume = 0.0f;
                // This is the volume Reset just set, because _Play and _PlayMusic always call
                // Reset before Play; the envelope rises to it and falls back from it.
                float originalVolume = audioSource.volume;

                // With no fade-in the attack slope has zero length, so the envelope jumps to
                // originalVolume as soon as the start time passes.
                if (audioSubItemTemplate.m_fadeInTime > 0)
                {
                    audioSource.volume = startVolume;
                }

                double attackEndTime = m_dStartTime + audioSubItemTemplate.m_fadeInTime;
                // For example, an end at 10.0 with a 2 s fade-out gives a release from 8.0 to
                // 10.0, ending at silence.
                double releaseStartTime = dEndTime - audioSubItemTemplate.m_fadeOutTime;
                var attackSlope = new zAudioController.zAudioEnvelopeProcessor.Slope(m_dStartTime, startVolume, attackEndTime, originalVolume);
                // A looping sound has no fixed end, so it gets only the attack slope, as does a
                // sub-item without a fade-out.
                if(audioSubItemTemplate.m_fadeOutTime == 0 || m_loop)
                {                  
                    m_subItemAmpEnvProcessors.Add(new zAudioController.zAudioSubItemAmpEnvProcessor(m_audioID, audioSource, attackSlope, m_audioItemTemplate.m_stopWhenSceneLoads));
                }
                else 
                {
                    var releaseSlope = new zAudioController.zAudioEnvelopeProcessor.Slope(releaseStartTime, originalVolume, dEndTime, startVolume);
                    m_subItemAmpEnvProcessors.Add(new zAudioController.zAudioSubItemAmpEnvProcessor(m_audioID, audioSource, attackSlope, releaseSlope, m_audioItemTemplate.m_stopWhenSceneLoads));
                }
            }
        }

        public void Play(float delay = 0.0f, float startTime = 0.0f)
        {
            // Stale processors from a previous play are dropped, so only this play's envelopes are
            // raised.
            m_subItemAmpEnvProcessors.Clear();

            switch (m_pickSubItemMode)
            {
                case PickSubItemMode.Random:
                    // Next's upper bound is excluded, giving an index from 0 to count-1.
                    PlaySubItem(ms_Rnd.Next(0, m_numSubItems), delay, startTime);
                break;
                case PickSubItemMode.Sequence:
                    PlaySubItem(m_audioItemTemplate.NextSubItemIndex(), delay, startTime);
				break;
                case PickSubItemMode.AllSimultaneously:
					for (int i = 0; i < m_numSubItems; i++) {
                        PlaySubItem(i, delay, startTime);
					}
				break;
                case PickSubItemMode.Disabled:
                    //this should never happen
                break;
            }

            // The event is raised only when some sub-item has a fade, which keeps FadeProcessor
            // from being registered for plain sounds.
            if (m_subItemAmpEnvProcessors.Count > 0)
            {
                ZEventSystem.Raise(new zAudioController.zAudioSubItemAmpEnvProcessor.Event(m_subItemAmpEnvProcessors));
            }
        }
        /// <summary>
        /// Three paths. A positive length on a playing item starts a fade, and while a fade is
        /// running later calls are ignored, so the first length wins. Without a fade,
        /// bDestroyAfterFade destroys the item at once. Otherwise every source is stopped and the
        /// item stays in its pool for reuse.
        /// </summary>
        public void Stop(float fFadeOutLength = 0.0f, bool bDestroyAfterFade = false)
        {
            if (fFadeOutLength > 0.0f && IsPlaying())
            {
                if (!m_isFadingOut)
                {
                    // Snapshot of each source's current volume, in source order, for FadeOut to
                    // interpolate from.
                    m_fPreFadeVolumes = m_audioSources.Select(pAudioSource => pAudioSource.volume).ToList();
                    m_fFadeOutLength = fFadeOutLength;
                    m_dFadeOutStart = AudioSettings.dspTime;
                    m_dFadeOutEnd = m_dFadeOutStart + fFadeOutLength;
                    m_destroyAfterFade = bDestroyAfterFade;
                    m_isFadingOut = true;
                    ZEventSystem.Raise(new zAudioController.zAudioFadeOutEvent(this));
                }
            }
            else if(bDestroyAfterFade)
            {
                StopAndDestroy();
            }
            else
            {
                for (int i = 0; i < m_audioSources.Count; i++)
                {
                    AudioSource audioSource = m_audioSources[i];
                    audioSource.Stop();
                }
            }
        }
        /// <summary>
        /// Destroys each source's GameObject and empties the list, so the item then reports
        /// IsPlaying false; the null checks use Unity's overloaded equality, which also catches
        /// objects already destroyed.
        /// </summary>
        public void StopAndDestroy()
        {
            if( m_audioSources != null )
            {
                for (int i = 0; i < m_audioSources.Count; i++)
                {
                    AudioSource audioSource = m_audioSources[i];
                    if (audioSource != null)
                    {
                        audioSource.Stop();
                        if (audioSource.gameObject != null)
                        {
                            Destroy(audioSource.gameObject);
                        }
                    }
                }
                m_audioSources.Clear();
            }
            m_destroyAfterFade = false;
        }
        public void Pause()
        {
            for (int i = 0; i < m_audioSources.Count; i++)
            {
                AudioSource audioSource = m_audioSources[i];
                audioSource.Pause();
            }
        }
        public void UnPause()
        {
            for (int i = 0; i < m_audioSources.Count; i++)
            {
                AudioSource audioSource = m_audioSources[i];
                audioSource.UnPause();
            }
        }
        /// <summary>
        /// Draws new jitter on every call. Final volume is (sub volume + jitter) × template volume
        /// × fader.
        /// </summary>
        public void SetVolume(float faderVolume)
        {
            for (int i = 0; i < m_audioSources.Count; i++)
            {
                AudioSource audioSource = m_audioSources[i];

                zAudioSubItemTemplate audioSubItemTemplate = m_audioSubItemTemplates[i];
                float randomDelta = audioSubItemTemplate.m_randomVolumePercent == 0.0f ? 0.0f : audioSubItemTemplate.m_randomVolumePercent * ((float)(ms_Rnd.NextDouble()) * 2.0f - 1.0f) * audioSubItemTemplate.m_volume;

                audioSource.volume = (audioSubItemTemplate.m_volume + randomDelta) * m_audioItemTemplateVolume * faderVolume;
            }
            m_faderVolume = faderVolume;
        }
        /// <summary>
        /// Adds a semitone offset to each sub-item's own pitch and draws new random pitch: sub
        /// pitch 0 and pitch 12 give rate 2.0.
        /// </summary>
        public void SetPitch(float pitch)
        {
            for (int i = 0; i < m_audioSources.Count; i++)
            {
                zAudioSubItemTemplate audioSubItemTemplate = m_audioSubItemTemplates[i];
                AudioSource audioSource = m_audioSources[i];

                int randomDelta = audioSubItemTemplate.m_randomPitch == 0 ? 0 : ms_Rnd.Next(-audioSubItemTemplate.m_randomPitch, audioSubItemTemplate.m_randomPitch);

                audioSource.pitch = Mathf.Pow(2.0f, (audioSubItemTemplate.m_pitch + pitch + randomDelta) * ms_fRecipOctaveSteps);
            }
        }
        /// <summary>
        /// Writes a raw rate to every source, replacing any semitone settings from Reset or
        /// SetPitch.
        /// </summary>
        public void SetRate(float rate)
        {
            for (int i = 0; i < m_audioSources.Count; i++)
            {
                AudioSource audioSource = m_audioSources[i];    
                audioSource.pitch = rate;
            }
        }

        /// <summary>
        /// Prepares a pooled or new item for another play: it clears fade state and draws new
        /// volume and pitch jitter. With sub volume 1, 10% jitter, template volume 0.5 and fader
        /// 0.8, volume lands between 0.36 and 0.44.
        /// </summary>
        public void Reset(float faderVolume)
        {
            m_fFadeOutLength = 0.0f;
            m_dFadeOutStart = 0.0;
            m_dFadeOutEnd = 0.0;
            m_fPreFadeVolumes = null;
            m_faderVolume = faderVolume;
            m_isFadingOut = false;

            for (int i = 0; i < m_audioSubItemTemplates.Count; i++)
            {
                zAudioSubItemTemplate audioSubItemTemplate = m_audioSubItemTemplates[i];
                AudioSource audioSource = m_audioSources[i];

				float randomVolumeDelta = audioSubItemTemplate.m_randomVolumePercent == 0 ? 0.0f : audioSubItemTemplate.m_randomVolumePercent * ((float)(ms_Rnd.NextDouble()) * 2.0f - 1.0f) * audioSubItemTemplate.m_volume;

                audioSource.volume = (audioSubItemTemplate.m_volume + randomVolumeDelta) * m_audioItemTemplateVolume * faderVolume;

                int randomPitchDelta = audioSubItemTemplate.m_randomPitch == 0 ? 0 : ms_Rnd.Next(-audioSubItemTemplate.m_randomPitch, audioSubItemTemplate.m_randomPitch);

                audioSource.pitch = Mathf.Pow(2.0f, (audioSubItemTemplate.m_pitch + randomPitchDelta) * ms_fRecipOctaveSteps);
            }  
        }
    }

    /// <summary>
    /// Piecewise-linear envelope: a queue of time/value segments evaluated against
    /// AudioSettings.dspTime and consumed as each one ends.
    /// </summary>
    public class zAudioEnvelopeProcessor
    {
        public struct Slope
        {
            public double m_time1;
            public double m_time2;
            public double m_durationRecip;
            public float m_value1;
            public float m_value2;

            public Slope(double time1, float value1, double time2, float value2)
            {
                m_time1 = time1;
                m_value1 = value1;
                m_time2 = time2;
                m_value2 = value2;
                // Duration is floored at 0.0001 s to avoid dividing by zero, so a zero-length
                // slope gets a reciprocal of 10000 and steps almost at once.
                m_durationRecip = 1.0f / Mathf.Max(0.0001f, (float)(time2 - time1));
            }
        }

        private Queue<Slope> m_slopes;

        public zAudioEnvelopeProcessor(Queue<Slope> slopes)
        {
            m_slopes = slopes;
        }

        /// <summary>
        /// Drops every slope that has ended, remembering the last end value, then interpolates
        /// within the current slope. With an attack from 0 to 1 over 10.0–10.5, time 10.25 gives
        /// 0.5. When the last slope ends, its end value is returned once; the next call finds the
        /// queue empty and returns null, which marks the envelope as finished.
        /// </summary>
        public float? GetValueForDSPTIme()
        {
            float? retVal = null;

            double time = AudioSettings.dspTime;
            while (m_slopes.Count > 0 && time >= m_slopes.Peek().m_time2)
            {
                var slope = m_slopes.Dequeue();             
                retVal = slope.m_value2; 
            }
       
            if (m_slopes.Count > 0)
            {             
                Slope slope = m_slopes.Peek();
                if (time >= slope.m_time1)
                {              
                    float delta = (float)((time - slope.m_time1) * slope.m_durationRecip);
                    retVal = Mathf.Lerp(slope.m_value1, slope.m_value2, delta);
                }
                else
                {
                    // Before the slope starts, as during a scheduled delay, the start value is
                    // held, which keeps a fading-in source silent until it begins.
                    retVal = slope.m_value1;
                }
            }

            return retVal;
        }
    }

    /// <summary>
    /// Ties one AudioSource to its envelope. The item ID and scene flag let ClearFadeProcessors and
    /// StopOnSceneChange filter processors without going back to the item.
    /// </summary>
    private class zAudioSubItemAmpEnvProcessor
    {
        public class Event : ZGameEvent
        {
            public readonly List<zAudioController.zAudioSubItemAmpEnvProcessor> m_processors;
            public Event(List<zAudioController.zAudioSubItemAmpEnvProcessor> processors)
            {
                m_processors = processors;
            }
        }

        private AudioSource m_audioSource;
        private zAudioEnvelopeProcessor m_envProcessor;

        public bool m_stopWhenSceneLoads { get; private set; }
        public string m_audioItemID { get; private set; }

        public zAudioSubItemAmpEnvProcessor(string audioItemID, AudioSource audioSource, zAudioEnvelopeProcessor.Slope attackSlope, bool stopWhenSceneLoads)
        {
            m_audioItemID = audioItemID;
            m_audioSource = audioSource;

            Queue<zAudioEnvelopeProcessor.Slope> slopes = new Queue<zAudioEnvelopeProcessor.Slope>();
            slopes.Enqueue(attackSlope);
            m_envProcessor = new zAudioEnvelopeProcessor(slopes);
            m_stopWhenSceneLoads = stopWhenSceneLoads;         
        }

        public zAudioSubItemAmpEnvProcessor(string audioItemID, AudioSource audioSource, zAudioEnvelopeProcessor.Slope attackSlope, zAudioEnvelopeProcessor.Slope releaseSlope, bool stopWhenSceneLoads)
        {
            m_audioItemID = audioItemID;
            m_audioSource = audioSource;

            Queue<zAudioEnvelopeProcessor.Slope> slopes = new Queue<zAudioEnvelopeProcessor.Slope>();
            slopes.Enqueue(attackSlope);
            slopes.Enqueue(releaseSlope);
            m_envProcessor = new zAudioEnvelopeProcessor(slopes);
            m_stopWhenSceneLoads = stopWhenSceneLoads;
        }

        /// <summary>
        /// Returns true once the envelope yields null or the source is gone, so List.RemoveAll in
        /// FadeProcessor drops it; otherwise it writes the envelope value as the volume.
        /// </summary>
        public bool ProcessAmpEnvelope()
        {
            float? envelopeValue = m_envProcessor.GetValueForDSPTIme();
            bool bRet = true;
            if (envelopeValue != null && m_audioSource != null)
            {
                m_audioSource.volume = envelopeValue.Value;
                bRet = false;
            }
            return bRet;
        }
    }

    public PlayState m_ePlayState { get; private set; }
    /// <summary>
    /// Created fresh by _PlayMusic and never put into a pool, so the pool code and
    /// _GetAllAudioItems do not see it.
    /// </summary>
    public zAudioItem m_currentlyPlayingMusic { get; private set; }

    private ZEventBank m_EventBank;

    /// <summary>
    /// Guards against registering FadeProcessor twice; every path that registers or unregisters it
    /// also sets this flag.
    /// </summary>
    private bool m_bProcessingFades = false;
    /// <summary>
    /// Last linear volumes passed to the setters, returned by the getters; the mixer itself is not
    /// touched until a setter runs.
    /// </summary>
    private float m_fSFXVolume = 1.0f;
    private float m_fMusicVolume = 1.0f;

    public CurrentInspectorSelection m_currentInspectorSelection;

    private Dictionary<string, zAudioItemTemplate> m_audioItemTemplatesDictionary = new Dictionary<string, zAudioItemTemplate>();
    /// <summary>
    /// Per-ID pools ordered oldest first: _Play appends at the end and DequeueAudioItemFromPool
    /// takes from the front.
    /// </summary>
    private Dictionary<string, LinkedList<zAudioItem>> m_audioItemPools = new Dictionary<string, LinkedList<zAudioItem>>();

    /// <summary>
    /// A set, so repeated fade events for the same item add it only once.
    /// </summary>
    private HashSet<zAudioItem> m_FadeOutSet = new HashSet<zAudioItem>();
    private List<zAudioSubItemAmpEnvProcessor> m_AmpEnvProcessors = new List<zAudioSubItemAmpEnvProcessor>();

    public List<zAudioCategory> m_audioCategories;
    public AudioMixer m_MasterMixer;
    public AudioMixerGroup m_MusicMixerGroup;
    public AudioMixerGroup m_SFXMixerGroup;

    /// <summary>
    /// IDs of templates skipped by OnEnable for a null clip, reported by AssertForMissingClips.
    /// </summary>
    private List<string> m_missingClips = new List<string>();

    /// <summary>
    /// Sets the singleton only if none exists yet; OnEnable then sets it unconditionally.
    /// </summary>
    public zAudioController()
    {
        if (instance == null)
        {
			instance = this;
			m_ePlayState = PlayState.Playing;
        }
    }

    /// <summary>
    /// Rebuilds both lookups from the categories. A duplicate ID already pooled is skipped, so the
    /// first usable template with an ID wins. A template with any null clip is left out, so plays
    /// for that ID return null.
    /// </summary>
    public void OnEnable()
    {
        instance = this;

        if (m_audioCategories != null)
        {
            m_audioItemPools.Clear();
            m_audioItemTemplatesDictionary.Clear();
            foreach (zAudioCategory audioCategory in m_audioCategories )
            {
                for( int i = 0; i < audioCategory.m_audioItemTemplates.Count; i++ )
                {
                    zAudioController.zAudioItemTemplate audioItemTemplate = audioCategory.m_audioItemTemplates[i];
                    LinkedList<zAudioItem> audioItemPool = null;
                    m_audioItemPools.TryGetValue(audioItemTemplate.m_audioID, out audioItemPool);
                    if( audioItemPool == null)
                    {
                        bool allClipsExist = true;
                        for (int j = 0; j < audioItemTemplate.m_audioSubItemTemplates.Count; j++)
                        {
                            if (audioItemTemplate.m_audioSubItemTemplates[j].m_audioClip == null)
                            {
                                allClipsExist = false;
                            }
                        }

                        if (allClipsExist)
                        {
                            m_audioItemPools.Add(audioItemTemplate.m_audioID, new LinkedList<zAudioItem>());
                            m_audioItemTemplatesDictionary.Add(audioItemTemplate.m_audioID, audioItemTemplate);
                        }
                        else
                        {
                            m_missingClips.Add(audioItemTemplate.m_audioID);
                            continue;
                        }
                    }
                }
            }
        }

        // Subscribes to game-state, fade-out and envelope events; OnDisable removes them all.
        m_EventBank = new ZEventBank(
           ZEventBank.Listener<GameStateEvent>(OnGameStateEvent),
			ZEventBank.Listener<zAudioFadeOutEvent>(OnAudioFadeOutEvent),
			ZEventBank.Listener<zAudioSubItemAmpEnvProcessor.Event>(OnAudioSubItemAmpEnvProcessorEvent)
			);
    }

    /// <summary>
    /// Destroys all pooled items and the music item before dropping the listeners.
    /// </summary>
    public void OnDisable()
    {
        _StopAllAndDestroy();
        m_EventBank.RemoveAll();
    }

    /// <summary>
    /// Drops fades and envelopes for scene-bound items, destroys those items, and rebuilds the pool
    /// dictionary without their IDs. Where plus ToDictionary builds a new dictionary instead of
    /// removing keys while looping over the old one. GetOrCreateAudioItemPool restores an empty
    /// pool on the next play.
    /// </summary>
    private void StopOnSceneChange()
    {      
        m_FadeOutSet.RemoveWhere(audioItem => audioItem.m_audioItemTemplate.m_stopWhenSceneLoads);
        m_AmpEnvProcessors.RemoveAll(processor => processor.m_stopWhenSceneLoads);
        m_audioItemPools = m_audioItemPools.Where(kv => {
            bool found = false;
            zAudioItemTemplate audioItemTemplate;
            m_audioItemTemplatesDictionary.TryGetValue(kv.Key, out audioItemTemplate);
            if( audioItemTemplate != null && audioItemTemplate.m_stopWhenSceneLoads)
            {
                found = true;
                LinkedList<zAudioItem> audioItemPool = kv.Value;
                if (audioItemPool != null)
                {
                    foreach (zAudioItem audioItem in kv.Value)
                    {
                        audioItem.StopAndDestroy();
                    }
                    audioItemPool.Clear();
                }
            }
            return !found;
        }).ToDictionary(repKV => repKV.Key, repKV => repKV.Value);
    }

    /// <summary>
    /// Unity's scene-loaded message; it runs the same cleanup as a game-state change.
    /// </summary>
    private void OnLevelWasLoaded(int level)
    {
        StopOnSceneChange();
    }

    /// <summary>
    /// Every game-state event triggers the scene cleanup; entering the title state also logs the
    /// missing-clip list.
    /// </summary>
    private void OnGameStateEvent(GameStateEvent e)
    {
        if (e.state == Game.eStates.title)
        {
            AssertForMissingClips();
        }

        StopOnSceneChange();
    }

    /// <summary>
    /// The first queued fade registers FadeProcessor; later ones only join the set.
    /// </summary>
    private void OnAudioFadeOutEvent(zAudioFadeOutEvent e)
    {
        m_FadeOutSet.Add(e.m_audioItem);
        if(!m_bProcessingFades)
        {
            m_bProcessingFades = true;
            ZProcessor.Register(FadeProcessor);
        }
    }
    private void OnAudioSubItemAmpEnvProcessorEvent(zAudioSubItemAmpEnvProcessor.Event e)
    {
        m_AmpEnvProcessors.AddRange(e.m_processors);
        if (!m_bProcessingFades)
        {
            m_bProcessingFades = true;
            ZProcessor.Register(FadeProcessor);
        }
    }

    private bool FadeAudioItem(zAudioItem audioItem)
    {
        return audioItem.FadeOut();
    }

    private bool ProcessAmpEnvelope(zAudioSubItemAmpEnvProcessor audioSubItemAmpEnvProcessor)
    {
        return audioSubItemAmpEnvProcessor.ProcessAmpEnvelope();
    }

    /// <summary>
    /// The remove predicates advance each fade and envelope as a side effect and remove those that
    /// report done. When both collections are empty, the processor unregisters and clears the flag
    /// so the next event registers it again.
    /// </summary>
    private void FadeProcessor()
    {
        m_FadeOutSet.RemoveWhere(FadeAudioItem);
        m_AmpEnvProcessors.RemoveAll(ProcessAmpEnvelope);

        if ( m_FadeOutSet.Count == 0  && m_AmpEnvProcessors.Count == 0 )
        {
            m_bProcessingFades = false;          
            ZProcessor.Unregister(FadeProcessor);
        }
    }

    /// <summary>
    /// Lookup only, so queries such as _IsPlaying do not add entries to the pool dictionary.
    /// </summary>
    private LinkedList<zAudioItem> GetAudioItemPool(string sAudioID)
    {
        LinkedList<zAudioItem> pool = null;
        m_audioItemPools.TryGetValue(sAudioID, out pool);
        return pool;
    }

    private LinkedList<zAudioItem> GetOrCreateAudioItemPool(string sAudioID)
    {       
        LinkedList<zAudioItem> pool = null;
        m_audioItemPools.TryGetValue(sAudioID, out pool);
        if( pool == null )
        {
            pool = new LinkedList<zAudioItem>();
            m_audioItemPools.Add(sAudioID, pool);
        }
        return pool;
    }

    // Given the ID of an audio item, first find the availability poll for that type...
    // Then get the next available from the pool...
    private zAudioItem DequeueAudioItemFromPool(string sAudioID)
    {
        zAudioItem audioItem = null;
        LinkedList<zAudioItem> pool = GetOrCreateAudioItemPool(sAudioID);

        // Poll and replace...
        if (pool.Count > 0 && !pool.First().IsPlaying() )
        {
            audioItem = pool.First();          
            pool.RemoveFirst();
        }

        return audioItem;
    }

    private void EnqueueAudioItemToPool(zAudioItem audioItem)
    {
        LinkedList<zAudioItem> pool = GetOrCreateAudioItemPool(audioItem.m_audioID);
        pool.AddLast(audioItem);
    }

    /// <summary>
    /// Returns null for an unknown ID, a pause, a full cap or a play too soon after the last one.
    /// The cap walk starts at the newest item and counts consecutive playing items, stopping at the
    /// first idle one: with cap 2 and the two newest playing, bCreateNew becomes true and nothing
    /// is played.
    /// </summary>
    private zAudioItem _Play(string sAudioID, float volume = 1.0f, float delay = 0.0f, float startTime = 0.0f)
    {
        zAudioItem ret = null;
        zAudioItemTemplate audioItemTemplate = null;
        m_audioItemTemplatesDictionary.TryGetValue(sAudioID, out audioItemTemplate);

        if (audioItemTemplate != null )
        {
            if(m_ePlayState == PlayState.AllPaused && !audioItemTemplate.m_ignoresPause)
            {
                return null;
            }
            bool bCreateNew = false;
            double lastStartTime = 0;
            int numPlayingItems = 0;
            LinkedList<zAudioItem> audioItemPool = GetOrCreateAudioItemPool(sAudioID);
            if (audioItemPool != null)
            {
                if (audioItemPool.Count > 0)
                {
                    // The newest item's start includes its scheduled delay, so a future start
                    // makes the difference below negative and blocks the play; an empty pool
                    // leaves 0, which always passes.
                    lastStartTime = audioItemPool.Last().m_dStartTime;
                }
                if (audioItemTemplate.m_maxInstanceCount > 0)
                {
                    for (var node = audioItemPool.Last; node != null; node = node.Previous)
                    {
                        zAudioItem audioItem = node.Value;
                        if (numPlayingItems < audioItemTemplate.m_maxInstanceCount && audioItem.IsPlaying() )
                        {
                            numPlayingItems++;
                        }
                        else
                        {
                           break;
                        }
                    }
                    bCreateNew = numPlayingItems >= audioItemTemplate.m_maxInstanceCount;
                }
            }
            if (!bCreateNew)
            {
                if (audioItemTemplate.m_minTimeBetweenPlay <= 0.0f || AudioSettings.dspTime - lastStartTime > audioItemTemplate.m_minTimeBetweenPlay)
                {
                    ret = DequeueAudioItemFromPool(sAudioID);
                    if (ret == null && audioItemTemplate != null )
                    {
                        AudioMixerGroup audioMixerGroup = audioItemTemplate.m_audioGroup == AudioGroup.SFX ? m_SFXMixerGroup : m_MusicMixerGroup;
                        ret = new zAudioItem(gameObject.transform, sAudioID, audioMixerGroup, audioItemTemplate, audioItemTemplate.m_audioSubItemTemplates);
                    }

                    if (ret != null)
                    {
                        // Reset must come before Play, because PlaySubItem reads the reset volume
                        // as the envelope's peak.
                        ret.Reset(volume);
                        ret.Play(delay, startTime);

                        // The item goes to the back of the pool whether it was reused or new, so
                        // the pool holds the newest item last.
                        EnqueueAudioItemToPool(ret);
                    }
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Each call goes through _Play's checks, so the cap and minimum spacing still apply. With
    /// separation 0.1 and range 0.05, item 2 is delayed between 0.2 and 0.25 s.
    /// </summary>
    private void _PlayBatch (string sAudioID, int numItems, float volume = 1f, float minSeparation = 0, float randomDelayRange = 0.0f, float startTime = 0.0f)
    {
        for (var i = 0; i < numItems; i++)
        {
            var delay = minSeparation * i + (float)ms_Rnd.NextDouble() * randomDelayRange;
            _Play(sAudioID, volume, delay, startTime);
        }
    }

    /// <summary>
    /// Resumes a paused state first. Asking again for the music already playing keeps it running
    /// and ignores volume, delay and start time. A different ID fades the old music out over 0.4 s
    /// and destroys it, then builds a new item on the music mixer group.
    /// </summary>
    private zAudioItem _PlayMusic(string sAudioID, float volume = 1.0f, float delay = 0.0f, float startTime = 0.0f)
    {
        switch(m_ePlayState)
        {
            case PlayState.MusicPaused:
            _UnpauseMusic();
            break;
            case PlayState.AllPaused:
            _UnpauseAll();
            break;
        }
       
        if (m_currentlyPlayingMusic == null || m_currentlyPlayingMusic.m_audioItemTemplate.m_audioID != sAudioID)
        {
            if (m_currentlyPlayingMusic != null)
            {
                m_currentlyPlayingMusic.Stop(0.4f, true);
            }

            m_currentlyPlayingMusic = null;

            // Find new music item...
            zAudioItemTemplate audioItemTemplate = null;
            m_audioItemTemplatesDictionary.TryGetValue(sAudioID, out audioItemTemplate);

            if (audioItemTemplate != null)
            {
                m_currentlyPlayingMusic = new zAudioItem(gameObject.transform, sAudioID, m_MusicMixerGroup, audioItemTemplate, audioItemTemplate.m_audioSubItemTemplates);

                if (m_currentlyPlayingMusic != null)
                {
                    m_currentlyPlayingMusic.Reset(volume);
                    m_currentlyPlayingMusic.Play(delay, startTime);

                    if (m_ePlayState != PlayState.Playing)
                    {
                        m_currentlyPlayingMusic.Pause();
                    }
                }
            }
        }

        return m_currentlyPlayingMusic;
    }

    /// <summary>
    /// Pooled items are stopped, with an optional fade, and stay in their pool for reuse, while
    /// matching music is also destroyed. An unknown ID still gets an empty pool through
    /// GetOrCreateAudioItemPool.
    /// </summary>
    private void _Stop(string sAudioID, float fFadeOutLength = 0.0f)
    {      
        LinkedList<zAudioItem> pool = GetOrCreateAudioItemPool(sAudioID);
        for( var i = pool.First; i != null; i = i.Next)
        {
            zAudioItem item = i.Value;
            item.Stop(fFadeOutLength, false);
        }

        if (m_currentlyPlayingMusic != null && m_currentlyPlayingMusic.m_audioID == sAudioID)
        {
            m_currentlyPlayingMusic.Stop(fFadeOutLength, true);
            m_currentlyPlayingMusic = null;
        }
    }
    /// <summary>
    /// Fades over 0.4 s by default; a length of 0 goes through Stop's destroy path and removes the
    /// music at once.
    /// </summary>
    private void _StopMusic(float fFadeOut = 0.4f)
    {
        if (m_currentlyPlayingMusic != null )
        {
            m_currentlyPlayingMusic.Stop(fFadeOut, true);
            m_currentlyPlayingMusic = null;
        }
    }
    /// <summary>
    /// Skips pooled items that ignore pause, but pauses the music regardless of its template.
    /// </summary>
    private void _PauseAll()
    {
        foreach (var pool in m_audioItemPools.Values)
        {
            foreach (var audioItem in pool)
            {
                if (!audioItem.m_audioItemTemplate.m_ignoresPause)
                {
                    audioItem.Pause();
                }
            }
        }
        if( m_currentlyPlayingMusic != null)
        {
            m_currentlyPlayingMusic.Pause();
        }
        m_ePlayState = PlayState.AllPaused;
    }
    /// <summary>
    /// Calls UnPause on every pooled item, including those that were never paused, and sets
    /// Playing.
    /// </summary>
    private void _UnpauseAll()
    {
        foreach (var pool in m_audioItemPools.Values)
        {
            foreach (var audioItem in pool)
            {
                audioItem.UnPause();
            }
        }
        if (m_currentlyPlayingMusic != null)
        {
            m_currentlyPlayingMusic.UnPause();
        }
        m_ePlayState = PlayState.Playing;
    }
    /// <summary>
    /// Does not downgrade AllPaused to MusicPaused, so a later _UnpauseMusic cannot undo a full
    /// pause.
    /// </summary>
    private void _PauseMusic()
    {
        if (m_currentlyPlayingMusic != null)
        {
            m_currentlyPlayingMusic.Pause();
        }
        if (m_ePlayState != PlayState.AllPaused)
        {
            m_ePlayState = PlayState.MusicPaused;
        }
    }
    /// <summary>
    /// Acts only from MusicPaused; from AllPaused it does nothing, and _UnpauseAll is needed.
    /// </summary>
    private void _UnpauseMusic()
    {
        if (m_ePlayState == PlayState.MusicPaused)
        {
            if (m_currentlyPlayingMusic != null)
            {
                m_currentlyPlayingMusic.UnPause();
            }
            m_ePlayState = PlayState.Playing;
        }
    }

    // Convert SFX volume set in Inspector from range [0,1] in "a" units to db value...
    private void _SetAudioSFXVolume(float fSFXVolume)
    {        
        // 10·log10 of the clamped input: 0.5 gives about -3 dB and 0.1 gives -10 dB. The 1e-8
        // floor keeps 0 from becoming negative infinity and maps it to -80 dB.
        float targetvol = 10.0f * Mathf.Log10(Mathf.Clamp(fSFXVolume, 0.00000001f, 1.0f));

        // Set target volume on the SFX master mixer...
        m_MasterMixer.SetFloat(ms_sSFXVolumeExposedParameterName, targetvol);
        // The unclamped input is what the getter returns.
        m_fSFXVolume = fSFXVolume;
    }

    // Convert Music volume set in Inspector from range [0,1] in "a" units to db value...
    private void _SetAudioMusicVolume(float fMusicVolume)
    {       
        // Same conversion as the SFX setter, written to the music parameter.
        float targetvol = 10.0f * Mathf.Log10(Mathf.Clamp(fMusicVolume, .00000001f, 1.0f));

        // Set target volume on the Music master mixer...
        m_MasterMixer.SetFloat(ms_sMasterVolumexExposedParameterName, targetvol);
        m_fMusicVolume = fMusicVolume;
    }

    // Get SFX volume in [0,1] "a" representation...
    private float _GetAudioSFXVolume()
    {       
        return m_fSFXVolume;
    }

    // Get Music volume in [0,1] "a" representation...
    private float _GetAudioMusicVolume()
    {
        return m_fMusicVolume;
    }
        
    /// <summary>
    /// When music is kept, only fades and envelopes whose ID matches the current music survive. If
    /// nothing is left, FadeProcessor is unregistered here, since it would otherwise stay
    /// registered with nothing to do.
    /// </summary>
    private void ClearFadeProcessors( bool bKeepMusicAlive)
    {
        if (!bKeepMusicAlive || m_currentlyPlayingMusic == null)
        {
            m_FadeOutSet.Clear();
            m_AmpEnvProcessors.Clear();
        }
        else
        {
            m_FadeOutSet.RemoveWhere(item => item.m_audioID != m_currentlyPlayingMusic.m_audioID);
            m_AmpEnvProcessors.RemoveAll(ampEnv => ampEnv.m_audioItemID != m_currentlyPlayingMusic.m_audioID);
        }

        if(m_bProcessingFades && m_FadeOutSet.Count == 0 && m_AmpEnvProcessors.Count == 0)
        {
            m_bProcessingFades = false;
            ZProcessor.Unregister(FadeProcessor);
        }
    }

    /// <summary>
    /// Destroys every pooled item and removes all pools. Music is stopped at once unless it is kept
    /// and the state is Playing, so paused music is stopped even when bKeepMusicAlive is set.
    /// </summary>
    private void _StopAllAndDestroy(bool bKeepMusicAlive = false)
    {
        ClearFadeProcessors(bKeepMusicAlive);
        
        foreach (var pool in m_audioItemPools.Values)
        {
            while (pool.Count > 0)
            {
                var audioItem = pool.First();
                pool.RemoveFirst();
                if (audioItem != null)
                {
                    audioItem.StopAndDestroy();
                }
            }
        }

        m_audioItemPools.Clear();

        if (!bKeepMusicAlive || m_ePlayState != PlayState.Playing)
        {
            _StopMusic(0);
        }
    }
    
    private void _StopSFXAndDestroy()
    {
        _StopAllAndDestroy(true);
    }

    /// <summary>
    /// Gathers only pooled items that are playing now; the music item is not included.
    /// </summary>
    private List<zAudioController.zAudioItem> _GetAllAudioItems()
    {
        return m_audioItemPools.Values.Aggregate(new List<zAudioItem>(), (acc, items) => {
            acc.AddRange(items.Where(item => item.IsPlaying()));
            return acc;
        });
    }

    /// <summary>
    /// A matching current music item counts as playing even while paused; otherwise the pool is
    /// searched from newest to oldest for any playing item.
    /// </summary>
    private bool _IsPlaying(string audioID)
    {
        bool bRet = false;
        if (m_currentlyPlayingMusic != null && m_currentlyPlayingMusic.m_audioID == audioID)
        {
            bRet = true;
        }
        else
        {
            var audioItemPool = GetAudioItemPool(audioID);
            if (audioItemPool != null)
            {
                for(var node = audioItemPool.Last; node != null; node = node.Previous)
                {
                    zAudioItem audioItem = node.Value;
					if (audioItem.IsPlaying())
					{
                        bRet = true;
                        break;
                    }
                }
            }
        }

        return bRet;
    }

    private void AssertForMissingClips()
    {
        // The comma-joined IDs are logged as an assertion even when the list is empty.
        string filteredClipList = "zAudioController found missing audio clips for the following audio items: " + string.Join(",", m_missingClips.ToArray());
        Debug.LogAssertion(filteredClipList);
    }

    /// <summary>
    /// These static entry points all dereference instance, so calling them before any controller
    /// exists throws a NullReferenceException.
    /// </summary>
    public static void PlayBatch(string sAudioID, int numItems, float volume = 1f, float minSeparation = 0f, float randomDelayRange = 0.0f, float startTime = 0.0f)
    {
        instance._PlayBatch(sAudioID, numItems, volume, minSeparation, randomDelayRange, startTime);
    }
    public static zAudioItem Play(string sAudioID, float volume = 1.0f, float delay = 0.0f, float startTime = 0.0f)
    {
        return instance._Play(sAudioID, volume, delay, startTime);
    }

    public static zAudioItem PlayMusic(string sAudioID, float volume = 1.0f, float delay = 0.0f, float startTime = 0.0f)
    {
        return instance._PlayMusic(sAudioID, volume, delay, startTime);
    }

    public static void PauseAll()
    {
        instance._PauseAll();
    }

    public static void UnpauseAll()
    {
        instance._UnpauseAll();
    }

    public static void PauseMusic()
    {
        instance._PauseMusic();
    }

    public static void UnpauseMusic()
    {
        instance._UnpauseMusic();
    }

    public static void Stop(string sAudioID, float fFadeOutLength = 0.0f)
    {
        instance._Stop(sAudioID, fFadeOutLength);
    }

    public static void StopMusic(float fFadeOut = 0.4f)
    {
        instance._StopMusic(fFadeOut);
    }

    public static void SetAudioSFXVolume(float fSFXVolume)
    {
        instance._SetAudioSFXVolume(fSFXVolume);
    }
    public static void SetAudioMusicVolume(float fMusicVolume)
    {
        instance._SetAudioMusicVolume(fMusicVolume);
    }
    public static float GetAudioSFXVolume()
    {
        return instance._GetAudioSFXVolume();
    }
    public static float GetAudioMusicVolume()
    {
        return instance._GetAudioMusicVolume();
    }

    public static void StopAllAndDestroy()
    {
        instance._StopAllAndDestroy();
    }

    public static void StopSFXAndDestroy()
    {
        instance._StopSFXAndDestroy();
    }

    public static List<zAudioController.zAudioItem> GetAllAudioItems ()
    {
        return instance._GetAllAudioItems();
    }

    public static bool IsPlaying(string audioID)
    {
        return instance._IsPlaying(audioID);
    }
}
