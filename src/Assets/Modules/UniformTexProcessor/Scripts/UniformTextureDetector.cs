/*
 * Detects on the GPU whether a texture holds a single color and, if so, returns that color. The
 * constructor rejects systems without compute support and a null shader, then prepares the
 * "CSMain" kernel and its thread-group sizes. CheckUniform runs Process, which seeds a six-float
 * buffer, binds it with the texture and its size, dispatches the kernel over the image and reads
 * the buffer back. TryGetUniformColor then reads a flag at index 5, a value at index 0 and RGBA at
 * indices 1 to 4.
 */
using System;
using UnityEngine;
public class UniformTextureDetector
{
    private ComputeShader _computeShader;
    private readonly int _kernelHandle;
    private readonly Vector3Int _threadGroups;
    private const int BUFF_LENGTH = 6;
    public readonly Color DEFAULT_COLOR = Color.white;

    public UniformTextureDetector(ComputeShader computeShader)
    {
        if (!SystemInfo.supportsComputeShaders)
        {
            throw new NotSupportedException("Compute shaders not supported on this system!");
        }

        if (computeShader == null)
        {
            throw new ArgumentNullException("computeShader");
        }

        _computeShader = computeShader;
        GraphicUtils.InitComputeShaderKernel(_computeShader, "CSMain", ref _kernelHandle, ref _threadGroups);
    }

    public bool CheckUniform(Texture2D tex, out Color linearColor)
    {
        // Set before any work so the out parameter holds white on every false return, including
        // the catch path.
        linearColor = DEFAULT_COLOR;

        float[] data;
        try
        {
            Process(tex, out data);
        }
        catch (Exception e)
        {
            // Any exception while binding, dispatching or reading back is logged and reported as
            // not uniform instead of being rethrown.
            Debug.LogError("Could not process texture " + tex.name + ":\n" + e);
            return false;
        }

        return TryGetUniformColor(data, out linearColor);
    }

    private void Process(Texture2D textureToProcess, out float[] result)
    {
        ComputeBuffer buffer = new ComputeBuffer(BUFF_LENGTH, sizeof(float));
        float[] bufferData = new float[BUFF_LENGTH];
        // Every slot is seeded with 1; if the kernel wrote nothing, index 5 would stay 1 and
        // TryGetUniformColor would return false.
        for (int i = 0; i < bufferData.Length; i++)
            bufferData[i] = 1;

        buffer.SetData(bufferData);

        _computeShader.SetBuffer(_kernelHandle, "OutputBuffer", buffer);
        _computeShader.SetInt("width", textureToProcess.width);
        _computeShader.SetInt("height", textureToProcess.height);
        _computeShader.SetTexture(_kernelHandle, "Input", textureToProcess);

        // Group counts per axis come from the texture size and the kernel's thread-group size; Z
        // uses the kernel's Z size unchanged.
        int threadGroupsX = GraphicUtils.GetComputeShaderDispatchCount(textureToProcess.width, _threadGroups.x);
        int threadGroupsY = GraphicUtils.GetComputeShaderDispatchCount(textureToProcess.height, _threadGroups.y);
        int threadGroupsZ = _threadGroups.z;
        _computeShader.Dispatch(_kernelHandle, threadGroupsX, threadGroupsY, threadGroupsZ);

        result = new float[BUFF_LENGTH];
        // GetData waits for the dispatched work, so the array is complete before the buffer is
        // released.
        buffer.GetData(result);

        buffer.Release();
    }

    private bool TryGetUniformColor(float[] processResult, out Color linearColor)
    {
        linearColor = DEFAULT_COLOR;

        if (processResult == null || processResult.Length != BUFF_LENGTH)
        {
            Debug.LogError("TryGetUniformColor: Compute shader result is null!");
            return false;
        }

        //Second or more pixels are different
        if (processResult[5] > 0)
        {
            return false;
        }

        //Check if any pixels match
        if (processResult[0] < 1)
        {
            return false;
        }

        //r, g, b, a
        linearColor = new Color(processResult[1], processResult[2], processResult[3], processResult[4]);
        return true;
    }
}
