using UnityEngine;
using System.Collections;

//  =======================================================
//  Script: Bouncer.cs
//
//  Script description:
//  This script will move a gameobject up and down in a set bounce cycle. Script works well with tk2dsprites.
//
//  Notes:
//  You can simply drag this script onto a gameobject and go. Can muck around with addX & addY value for amount of displace and easing for behavior.
//
//  If you need multiple bounce amounts (or you're moving objects around) you should call UpdateHome($x, $y, $depth) to have it store the new home position.
// =======================================================


public class Bouncer : MonoBehaviour
{
    protected float homeX;
    protected float homeY;
    public float addX = 1;
    public float addY = 15;
    public float duration = .65f;

    /// <summary>
    /// Home is taken from the current position at Start, so the object must already be placed by
    /// then.
    /// </summary>
    void Start()
    {
        StartBounce();
    }

    public void StartBounce() {
        homeX = gameObject.transform.position.x;
        homeY = gameObject.transform.position.y;
        BouncerStartForward();
    }

    /// <summary>
    /// Stopping first keeps the old loop's OnComplete from restarting the bounce toward the
    /// previous home.
    /// </summary>
    public void UpdateHome(float newHomeX, float newHomeY, float depth) {
        iTween.Stop(gameObject);
        gameObject.transform.position = new Vector3(newHomeX, newHomeY, depth);
        StartBounce();
    }

    /// <summary>
    /// This snaps to home and drops any in-progress offset, but a running tween keeps moving the
    /// object.
    /// </summary>
    public void SetDepth(float depth) {
        gameObject.transform.position = new Vector3(homeX, homeY, depth);
    }

    /// <summary>
    /// The forward and backward legs call each other, so the bounce loops until iTween.Stop. One
    /// cycle is 2 × duration, which is 1.3 s at the default. With the defaults, a home of (100,
    /// 200) swings to (101, 215).
    /// </summary>
    public void BouncerStartForward() {
        Hashtable opt = new Hashtable();
        opt["x"] = homeX+addX;
        opt["y"] = homeY+addY;
        opt["time"] = duration;
        opt["easetype"] = iTween.EaseType.linear;
        opt["OnComplete"] = "BouncerStartBackward";

        iTween.MoveTo(gameObject, opt);
    }

    public void BouncerStartBackward() {
        Hashtable opt = new Hashtable();
        opt["x"] = homeX;
        opt["y"] = homeY;
        opt["time"] = duration;
        opt["easetype"] = iTween.EaseType.linear;
        opt["OnComplete"] = "BouncerStartForward";

        iTween.MoveTo(gameObject, opt);
    }
}
