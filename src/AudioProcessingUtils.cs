using UnityEngine;

public static class AudioProcessingUtils
{
	/// <summary>
	/// Reallocates an array only when it is null or a different length, so repeated calls with the
	/// same size reuse the same buffers.
	/// </summary>
	public static void CreateStereoArrays<T>(ref T[] values0, ref T[] values1, int size)
	{
		if (values0 == null || size != values0.Length)
			values0 = new T[size];
		if (values1 == null || size != values1.Length)
			values1 = new T[size];
	}
	
	public static void FillSamples(AudioSource audioSource, float[] samples0, float[] samples1)
	{
		audioSource.GetOutputData(samples0, 0);
		if (audioSource.clip.channels > 1)
		{
			// samples1 must be at least as long as samples0, because the merge loop indexes it by
			// samples0's length.
			audioSource.GetOutputData(samples1, 1);
			
			// Merge. This is applicable to mono sources when read as stereo.
			for (int i = 0; i < samples0.Length; i++)
				samples0[i] = (samples0[i] + samples1[i]) / 2;
		}
	}
	
	public static void FillSpectrum(AudioSource audioSource, float[] spectrum0, float[] spectrum1, FFTWindow fftWindow)
	{
		audioSource.GetSpectrumData(spectrum0, 0, fftWindow);
		if (audioSource.clip.channels > 1)
		{
			audioSource.GetSpectrumData(spectrum1, 1, fftWindow);
			
			// Merge. This is applicable to mono sources when read as stereo.
			for (int i = 0; i < spectrum0.Length; i++)
				spectrum0[i] = (spectrum0[i] + spectrum1[i]) / 2;
		}
	}
	
	// RMS log scaling of samples.
	// Take averaged samples, compute the root mean square, so the absolute value, and then convert into dB.
	public static float CalculateRmsOfSamples(float[] samples)
	{
		float rms = 0;
		for (int i = 0; i < samples.Length; i++)
			rms += samples[i] * samples[i];
		
		// An empty array gives 0/0, so the result is NaN.
		return Mathf.Sqrt(rms / samples.Length);
	}
	public static float CalculateAmplitudeOfSamples(float[] samples, float dbReference)
	{
		float rms = CalculateRmsOfSamples(samples);
		// Zero RMS returns negative infinity instead of calling Log10(0). An rms equal to
		// dbReference gives 0 dB, and ten times dbReference gives 20 dB.
		return rms == 0 ? float.NegativeInfinity : 20 * Mathf.Log10(rms / dbReference);
	}
}
