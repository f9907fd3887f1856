/*
 * Abstract MonoBehaviour whose virtual Stack does nothing unless a subclass overrides it.
 */
using UnityEngine;
using System.Xml.Serialization;
using System.Collections;
using System.Collections.Generic;
using Zenmetor.SoundManager;
using Zenmetor.Plugins.AOAnalytics;

public abstract  class Item : MonoBehaviour
{
    public virtual  void Stack(int count) { }
}
