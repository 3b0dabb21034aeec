/*
 * Holds six sound effects as AudioSource slots and exposes the component through the static
 * instance. instance stays null until Start runs, so calls through it only work after that. Play
 * maps each soundName value to its own source.
 */
using UnityEngine;

public class Sound : MonoBehaviour {
    public static Sound instance;
    /// <summary>
    /// Values start at 1, so default(soundName), which is 0, or any other undefined value, falls to
    /// the default branch and plays nothing.
    /// </summary>
    public enum soundName
    {
        select = 1,
        go = 2,
        eat = 3,
        danger = 4,
        juesha = 5,
        win = 6,
    }
    public AudioSource select;
    public AudioSource go;
    public AudioSource eat;
    public AudioSource danger;
    public AudioSource juesha;
    public AudioSource win;
    public static soundName moveSound;
	void Start () {
        instance = this;
	}
    public void Play(soundName name)
    {
        switch (name)
        {
            case soundName.select:
                select.Play();
                break;
            case soundName.go:
                go.Play();
                break;
            case soundName.eat:
                eat.Play();
                break;
            case soundName.danger:
                danger.Play();
                break;
            case soundName.juesha:
                juesha.Play();
                break;
            case soundName.win:
                win.Play();
                break;
            default:
                break;
        }
    }
}
