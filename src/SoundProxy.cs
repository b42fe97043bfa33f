/*
 * Plays music and sound effects through two pools of AudioSources held in static fields, so every
 * static method works on whatever the last Awake built. Awake creates the pools, loads each clip
 * under Resources/Audio into a name lookup and clamps the global volumes. Each play request
 * records its settings as an AudioVO in a per-name table that the volume methods read back. Update
 * clears a name's entry, raises EventSoundComplete and frees the source when a clip finishes.
 * Music fades in and out through HOTween over two seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class SoundProxy : MonoBehaviour
{
    
    public delegate void SoundEvent(SoundProxy sender, string name);
    public event SoundEvent EventSoundComplete;
    
    /// <summary>
    /// Pool sizes: at most this many music tracks and sound effects can play at once; requests
    /// beyond that are dropped.
    /// </summary>
    public int musicBuffer = 5;
    public int SFXBuffer = 30;
    
    public bool muteMusic = false;
    public bool muteSFX = false;
    public bool muteAll = false;
    
    public float musicVolume = 1.0f;
    public float sfxVolume = 1.0f;
    
    /// <summary>
    /// Static copies read by the static methods; the inspector mute flags are copied into them only
    /// when running in the editor.
    /// </summary>
    private static bool _muteMusic = false;
    private static bool _muteSFX = false;
    private static bool _muteAll = false;
    
    private static float _musicVolume;
    private static float _sfxVolume;
    
    private static AudioSource[] _musicSources;
    private static AudioSource[] _SFXSources;
    
    private static Dictionary<string, AudioClip> _soundLookup;
    private static Dictionary<string, AudioVO> _usedSounds;
    
    private void Awake() {
        _musicSources = new AudioSource[musicBuffer];
        _SFXSources = new AudioSource[SFXBuffer];
        
        _soundLookup = new Dictionary<string, AudioClip>();
        _usedSounds = new Dictionary<string, AudioVO>();
        
        // AudioSources are added to one child object per pool and read back with GetComponents,
        // which replaces the arrays allocated above.
        GameObject music = new GameObject();
        music.transform.parent = transform;
        music.name = "Music";
        
        for(int i = 0, ii = musicBuffer; i < ii; i ++){
            music.AddComponent<AudioSource>();
        }
        
        _musicSources = music.GetComponents<AudioSource>();
        
        GameObject sfx = new GameObject();
        sfx.transform.parent = transform;
        sfx.name = "sfx";
        
        for(int i = 0, ii = SFXBuffer; i < ii; i ++){
            sfx.AddComponent<AudioSource>();
        }
        
        _SFXSources = sfx.GetComponents<AudioSource>();
        
        object[] audioFiles = Resources.LoadAll("Audio");
        
        foreach (object obj in audioFiles) {
            AudioClip clip = obj as AudioClip;
            // Clip names are the lookup keys: two clips with the same name make Add throw, and any
            // loaded object that is not an AudioClip makes clip null here.
            _soundLookup.Add (clip.name, clip);
        }
        
        
        if(Application.isEditor) {
            _muteMusic = muteMusic;
            _muteSFX = muteSFX;
            _muteAll = muteAll;
        }
        
        _musicVolume = musicVolume;
        _musicVolume = Mathf.Clamp (_musicVolume, 0.0f, 1.0f);
        
        _sfxVolume = sfxVolume;
        _sfxVolume = Mathf.Clamp (_sfxVolume, 0.0f, 1.0f);
        
    }
    
    /// <summary>
    /// If the requested track is already playing it is only faded to the new volume and not
    /// restarted; every other playing track fades to zero over two seconds and is then stopped by
    /// StopSound.
    /// </summary>
    public static void PlayMusic(string name, float volume = 0.5f, float delay = 0, bool crossFade = false){
        bool playing = false;
        float timestamp = 0f;
        
        for(int i = 0, ii = _musicSources.Length; i < ii; i ++){
           
            AudioSource source = _musicSources[i];
            if(source.isPlaying && source.clip.name == name) {
                HOTween.Kill(source);
                playing = true;
                HOTween.To(source, 2.0f, new TweenParms().
                        Prop("volume", volume * _musicVolume));
            }
            
            else if(source.isPlaying) {
                HOTween.Kill(source);
                HOTween.To(source, 2.0f, new TweenParms().
                        Prop("volume", 0).
                        OnComplete(StopSound, new object[]{source.clip}));
                // With crossFade the new track starts at the current time of the faded one: a
                // track at 42.5 s makes the next start at 42.5 s. With several faded tracks the
                // last one in the pool wins.
                if(crossFade) {
                    timestamp = source.time;
                }
            }
            
        }
        
        if(!playing){
            
            AudioVO vo = new AudioVO();
            vo.clip = GetSound(name);
            vo.loop = true; 
            // Starts silent and fades up to targetVolume in the private PlayMusic, giving a
            // fade-in.
            vo.volume = 0.0f;
            vo.targetVolume = volume;
            vo.delay = delay;
            vo.timeStamp = timestamp;
            // Muted when either the music flag or the global flag is set.
            vo.mute = _muteMusic ? _muteMusic : _muteAll;
            
            // Each new request replaces the entry, so later volume changes use its targetVolume.
            if (_usedSounds.ContainsKey(name)){
                _usedSounds[name] = vo;
            } else {
                _usedSounds.Add(name, vo);
            }
            PlayMusic(vo);
        }
        
    }
    
    private static void StopSound(TweenEvent data) {

        // The tween's OnComplete parameter array carries the clip, so every source playing that
        // clip is stopped, not only the faded one.
        AudioClip clip = (data.parms as object[])[0] as AudioClip;
        
        StopMusic(clip.name);
    }
    
    /// <summary>
    /// Skips the request when any SFX source is already playing a clip of that name.
    /// </summary>
    public static void PlaySFXOnce(string name, float volume = 1.0f, float delay = 0, bool loop = false){
        
        if(IsSFXPlaying(name)) {
            return;
        }
        PlaySFX(name, volume, delay, loop);
        
    }
    
    public static void PlaySFX(string name, float volume = 1.0f, float delay = 0, bool loop = false){
        AudioVO vo = new AudioVO();
        vo.clip = GetSound(name);
        
        if(vo.clip == null) {
            //error
            Debug.LogWarning("NO AUDIO CLIP FOUND");
        }
        vo.timeStamp = Time.realtimeSinceStartup;
        vo.volume = volume;
        vo.delay = delay;
        vo.loop = loop;
        vo.mute = _muteSFX ? _muteSFX : _muteAll;
        
        
        // Only the first request for a name is recorded; while its entry exists, later copies play
        // with their own volume but volume changes read the first one.
        if(GetUsedSound(name) == null){
            _usedSounds.Add(name, vo);
        }
        
        PlaySound(vo);
    }
    
    
    public static void StopMusic(string name){
        
        for(int i = 0, ii = _musicSources.Length; i < ii; i ++){
            
            AudioSource source = _musicSources[i];
            if(source.clip == null) continue;
            // Clips are compared by reference to the lookup entry, so all copies of the named clip
            // stop.
            if(source.isPlaying && source.clip == GetSound(name)){
                source.Stop();
            }
            
        }
        
    }
    
    
    
    public static void StopSFX(string name){
        
        for(int i = 0, ii = _SFXSources.Length; i < ii; i ++){
            
            AudioSource source = _SFXSources[i];
            if(source.clip == null) continue;
            if(source.isPlaying && source.clip == GetSound(name)){
                source.Stop();
            }
            
        }
        
    }
    /// <summary>
    /// Pitch is set on every playing source of the clip in both pools.
    /// </summary>
    public static void ChangePitchOfClip(string name, float pitch){
        for(int i = 0, ii = _SFXSources.Length; i < ii; i ++){
            AudioSource source = _SFXSources[i];
            if(source.clip == null) continue;
            if(source.isPlaying && source.clip == GetSound(name)){
                source.pitch = pitch;
            } 
        }
        for(int i = 0, ii = _musicSources.Length; i < ii; i ++){
            AudioSource source = _musicSources[i];
            if(source.clip == null) continue;
            if(source.isPlaying && source.clip == GetSound(name)){
                source.pitch = pitch;
            }
            
        }
    }
    public static void ChangeVolumeOfClip(string name, float volume){
        for(int i = 0, ii = _SFXSources.Length; i < ii; i ++){
            AudioSource source = _SFXSources[i];
            if(source.clip == null) continue;
            if(source.isPlaying && source.clip == GetSound(name)){
                source.volume = volume *  _sfxVolume;
                // For SFX the entry keeps the raw volume, while the music branch below stores it
                // already multiplied by the music volume.
                GetUsedSound(name).volume =  volume;
            } 
        }
        for(int i = 0, ii = _musicSources.Length; i < ii; i ++){
            AudioSource source = _musicSources[i];
            if(source.clip == null) continue;
            if(source.isPlaying && source.clip == GetSound(name)){
                source.volume = volume * _musicVolume;
                GetUsedSound(name).volume =  volume * _musicVolume;
            }
            
        }
    }
    
    public static void ChangeVolumeOfSFX(float volume){
        for(int i = 0, ii = _SFXSources.Length; i < ii; i ++){
            
            AudioSource source = _SFXSources[i];
            
            if(source.clip == null) continue;
            if(source.isPlaying){
                HOTween.Kill(source);
                // Each playing effect tweens over two seconds to its recorded volume times the new
                // global volume: recorded 0.8 with volume 0.5 gives 0.4.
                HOTween.To(source, 2.0f, new TweenParms().
                        Prop("volume", (GetUsedSound(source.clip.name).volume) * volume));
            }
            
        }
        _sfxVolume = volume;
        _sfxVolume = Mathf.Clamp (_sfxVolume, 0.0f, 1.0f);
    }
    
    static void StopSFXAfterTween(TweenEvent evt) {
        string s = (evt.parms as object[])[0] as string;
        StopSFX(s);
    }
    public static void FadeOutSFX(string name, float volume = 0.0f){
        for(int i = 0, ii = _SFXSources.Length; i < ii; i ++){
            
            AudioSource source = _SFXSources[i];
            
            if(source.clip == null) continue;
            if(source.isPlaying && source.clip == GetSound(name)){
                HOTween.Kill(source);
                // A 0.1 s fade to recorded volume times volume times sfxVolume, then
                // StopSFXAfterTween stops every source of this name; with the default 0 it fades
                // to silence before stopping.
                HOTween.To(source, .1f, new TweenParms().
                        Prop("volume", (GetUsedSound(source.clip.name).volume) * volume * _sfxVolume).OnComplete(StopSFXAfterTween, new object[]{name}));
            }
            
        }
        
    }
    public static void ChangeVolumeOfMusic(float volume){
        for(int i = 0, ii = _musicSources.Length; i < ii; i ++){
            
            AudioSource source = _musicSources[i];
            
            if(source.clip == null) continue;
            
            if(source.isPlaying){
                HOTween.Kill(source);
                // Music uses targetVolume rather than volume, since music entries start at volume
                // 0 and fade toward targetVolume.
                HOTween.To(source, 2.0f, new TweenParms().
                        Prop("volume", (GetUsedSound(source.clip.name).targetVolume) * volume));
            }
            
        }
        _musicVolume = volume;
        _musicVolume = Mathf.Clamp (_musicVolume, 0.0f, 1.0f);
    }
    
    /// <summary>
    /// Unlike the per-group setters this applies at once without tweening, killing running music
    /// fades; SFX without a recorded entry keep their volume.
    /// </summary>
    public static void ChangeAllVolume(float volume) {
        for(int i = 0, ii = _musicSources.Length; i < ii; i ++){
            
            AudioSource source = _musicSources[i];
            
            if(source.clip == null) continue;
            
            if(source.isPlaying){
                HOTween.Kill(source);
                source.volume = (GetUsedSound(source.clip.name).targetVolume) * volume;
            }
            
        }
        
        for(int i = 0, ii = _SFXSources.Length; i < ii; i ++){
            
            AudioSource source = _SFXSources[i];
            
            if(source.clip == null) continue;
            
            if(source.isPlaying){
                AudioVO vo = GetUsedSound(source.clip.name);
                if(vo != null) {
                    source.volume = (vo.volume) * volume;
                }
            }
            
        }
        
        
        _musicVolume = volume;
        _sfxVolume = volume;

    }
    
    
    /// <summary>
    /// Takes the first idle source; when all are busy the track is not played. A targetVolume of 0
    /// skips the fade, leaving the source at vo.volume.
    /// </summary>
    private static void PlayMusic(AudioVO vo){
        
        AudioSource[] sources = _musicSources;
        
        for(int i = 0, ii = sources.Length; i < ii; i ++) {
            
            AudioSource source = sources[i];
            
            if(source.isPlaying) continue;
            
            source.clip = vo.clip;
            source.volume = vo.volume;
            if(vo.targetVolume != 0) {
                HOTween.Kill(source);
                HOTween.To(source, 2.0f, new TweenParms().
                        Prop("volume", (vo.targetVolume) * _musicVolume));
            }
            source.mute = vo.mute;
            source.loop = vo.loop;
            // Starts playback at the stored time offset, which is 0 unless a cross-fade captured
            // one.
            source.time = vo.timeStamp;
            source.PlayDelayed(vo.delay);
            
            break;
        }
        
    }
    
    private static void PlaySound(AudioVO vo){
        
        AudioSource[] sources = _SFXSources;
        
        for(int i = 0, ii = sources.Length; i < ii; i ++) {
            
            AudioSource source = sources[i];
            
            if(source.isPlaying) continue;
            
            source.clip = vo.clip;
            // Effects are scaled once by the global SFX volume: volume 0.8 with sfxVolume 0.5
            // plays at 0.4. PlaySFX leaves targetVolume at 0, so no tween runs.
            source.volume = vo.volume * _sfxVolume;
            if(vo.targetVolume != 0) {
                HOTween.Kill(source);
                HOTween.To(source, 2.0f, new TweenParms().
                        Prop("volume", vo.targetVolume));
            }
            source.mute = vo.mute;
            source.loop = vo.loop;
            source.PlayDelayed(vo.delay);
            
            break; 
        } 
    }
    
    private static AudioClip GetSound(string name) {
        return _soundLookup.ContainsKey (name) ? _soundLookup[name] : null;
    }
    
    private static AudioVO GetUsedSound(string name) {
        return _usedSounds.ContainsKey (name) ? _usedSounds[name] : null;
    }
    
    private static bool IsSFXPlaying(string name) {
        for(int i = 0, ii = _SFXSources.Length; i < ii; i ++){
            if(_SFXSources[i].isPlaying && _SFXSources[i].clip.name == name) return true;
        }
        return false;
    }
    
    private void Update() {
        
        for(int i = 0, ii = _musicSources.Length; i < ii; i ++) {
            AudioSource source = _musicSources[i];
            // A source that has stopped but still holds a clip has just finished; clearing the
            // clip afterwards makes each finish reported once.
            if(!source.isPlaying && source.clip != null) {
                _usedSounds.Remove (source.clip.name);
                if(EventSoundComplete != null) {
                    EventSoundComplete(this, source.clip.name);
                }
                source.clip = null;
            } 
        }
        
        for(int i = 0, ii = _SFXSources.Length; i < ii; i ++) {
            AudioSource source = _SFXSources[i];
            if(!source.isPlaying && source.clip != null) {
                // Another copy of the same effect may still play and read the entry.
                if(!IsSFXPlaying(source.clip.name)) {
                    _usedSounds.Remove (source.clip.name);
                }
                
                if(EventSoundComplete != null) {
                    EventSoundComplete(this, source.clip.name);
                }
                source.clip = null;
            }
        }
        
        // Editor-only: pressing M toggles the global mute and applies it to every source in both
        // pools.
        if(Application.isEditor && Input.GetKeyDown (KeyCode.M)){
            
            _muteAll = !_muteAll;
            
            for(int i = 0, ii = _musicSources.Length; i < ii; i ++) {
                AudioSource source = _musicSources[i];
                source.mute = _muteAll;
            }
            
            for(int i = 0, ii = _SFXSources.Length; i < ii; i ++) {
                AudioSource source = _SFXSources[i];
                source.mute = _muteAll;
            }
            
        }
    }
}

/// <summary>
/// Settings for one play request. targetVolume is left at 0 by the constructor, which the play
/// methods treat as no fade.
/// </summary>
public class AudioVO
{
    public AudioClip clip;
    public float volume;
    public float targetVolume;
    public float delay;
    public bool mute;
    public bool loop;
    public float timeStamp;
    public AudioType type;
    
    public AudioVO()
    {
        volume = 1;
        delay = 0f;
        mute = false;
        timeStamp = 0;
        loop = false;
       
    }
}
