using System;
using AOT;
using UnityEngine;

#if UNITY_IOS && !UNITY_EDITOR

/// This file controls iOS-specific behavior such as enabling/disabling events for when audio devices change.
public class iOSAudioHelpers : MonoBehaviour
{
    private delegate void AudioRouteChangedCallbackDelegate(int reason, bool isBluetooth);

    public static event AudioRouteChangedEvent AudioRouteChanged;
    public delegate void AudioRouteChangedEvent(AudioRouteChangeReason audioRouteChangeReason, bool isBluetooth);

    public static event BluetoothDeviceChangedEvent BluetoothDeviceChanged;
    /// Subscribing to this event lets you update the port, based on audio device changes
    public delegate void BluetoothDeviceChangedEvent(AudioRouteChangeReason audioRouteChangeReason);
    
    private static bool audioDeviceChangedCallbackReceived;
    private static bool isBluetooth;
    private static AudioRouteChangeReason audioRouteChangeReason;
    private bool anyOutputConnected;
    
    void Update()
    {
        if (iOSAudioHelpersConfiguration.PollOutputChangesOnUpdate)
        {
            var anyOutputConnected = AnyOutputConnected();
            if (anyOutputConnected != this.anyOutputConnected)
            {
                this.anyOutputConnected = anyOutputConnected;
                ResetAudioCategory();
            }
        }
        
        if (audioDeviceChangedCallbackReceived)
        {
            AudioRouteChanged?.Invoke(audioRouteChangeReason, isBluetooth);
            if (isBluetooth)
            {
                if (audioRouteChangeReason == AudioRouteChangeReason.NewDeviceAvailable ||
                    audioRouteChangeReason == AudioRouteChangeReason.OldDeviceUnavailable)
                {
                    BluetoothDeviceChanged?.Invoke(audioRouteChangeReason);
                }
            }

            audioDeviceChangedCallbackReceived = false;
        }
    }

    private static bool AnyOutputConnected()
    {
        return false;
    }

    // The native function can be automatically called when an an audio device is connected/disconnected
    [MonoPInvokeCallback(typeof(AudioRouteChangedCallbackDelegate))]
    static void AudioRouteChangedCallback (int reason, bool isBluetooth_)
    {
        isBluetooth = isBluetooth_;
        audioRouteChangeReason = (AudioRouteChangeReason) reason;
            
        audioDeviceChangedCallbackReceived = true;
    }
    
    public static void Setup ()
    {
    }

    public static void ResetAudioCategory()
    {
    }

    public static PortType GetInputsAndOutputsMask()
    {
        return 0;
    }

    [Flags]
    public enum PortType
    {
        AVAudioSessionPortHDMI = 1,
        AVAudioSessionPortAirPlay = 2,
        AVAudioSessionPortBluetoothA2DP = 4,
        AVAudioSessionPortBluetoothHFP = 8,
        AVAudioSessionPortBluetoothLE = 16,
        AVAudioSessionPortBuiltInMic = 32,
        AVAudioSessionPortBuiltInReceiver = 64,
        AVAudioSessionPortBuiltInSpeaker = 128,
        AVAudioSessionPortCarAudio = 256,
        AVAudioSessionPortLineIn = 512,
        AVAudioSessionPortLineOut = 1024,
        AVAudioSessionPortUSBAudio = 2048,
    }
}

#endif
