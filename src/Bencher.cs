/*
 * Runs one memory stress test chosen by a string key and logs a running count until the resource
 * runs out or a cap is reached. RunBenchmark writes the GPU texture key into the process
 * environment variable named by BENCH_TYPE and then reads it back, so that case runs unless
 * SetBenchType has stored a non-empty key, which takes precedence. Each case keeps every
 * allocation referenced in a local list and ends on a caught SystemException, which includes
 * out-of-memory failures.
 */
using UnityEngine;
using System;
using System.Threading;
using System.Collections.Generic;


public class Bencher:MonoBehaviour
{
	private const int BENCH_CHUNK_SIZE_LINEAR = 1024;
	/// <summary>
	/// 1024 * 1024 = 1,048,576, so one byte array or one Alpha8 texture of this size is one
	/// megabyte, which is what the logged counts assume.
	/// </summary>
	private const int BENCH_CHUNK_SIZE_SQ = BENCH_CHUNK_SIZE_LINEAR * BENCH_CHUNK_SIZE_LINEAR;
	//1mbytes

	private const string BENCH_TYPE = "benchtype";
	public const string SYS_MEM_BENCH = "sysmem";
	public const string GPU_TEX_MEM = "gputex";
	public const string GPU_DYN_TEX_MEM = "gpudyntex";
	public const string GPU_LOADED_TEX_MEM = "gpuldtex";
	private const int MAX_TEXTURES_TO_LOAD = 512;


    private static string _benchType = string.Empty;

    public static void SetBenchType(string type)
    {
        _benchType = type;
    }

    private void GenerateTexturesForLoad( )
	{

	}

	public static void RunBenchmark()
	{
		Debug.LogWarning("Starting benchmark...fasten your seatbelts");
		System.Environment.SetEnvironmentVariable(BENCH_TYPE, GPU_TEX_MEM, System.EnvironmentVariableTarget.Process);
		Debug.LogWarning("Starting Bench, please note that this test will run until it's death,trying to give best numbers");
        var benchType = System.Environment.GetEnvironmentVariable(BENCH_TYPE, System.EnvironmentVariableTarget.Process);
        if (!string.IsNullOrEmpty(_benchType))
        {
            benchType = _benchType;
        }

        Debug.LogWarning(benchType);

        switch (benchType)
		{
			case SYS_MEM_BENCH:
				//sys mem allocations, -good for 512 mb devices , let's check how far
				try{
					int i = 0;
					List<byte[]> bytesAllocations = new List<byte[]>();
					// This loop ends only through an exception. Each pass holds one more megabyte
					// and sleeps 10 ms.
					while (true)
					{
						//creating for each iteration big byte array for mem allocation
						byte[] bytes = new byte[BENCH_CHUNK_SIZE_SQ];

						//filling data chunk
						for (int j = 0; j < BENCH_CHUNK_SIZE_SQ; j++)
						{
							// (byte)j keeps the low eight bits, so the values 0 to 255 repeat 4096
							// times per chunk.
							bytes[j] = (byte)j;
						}

						//extending allocation
						bytesAllocations.Add(bytes);
						i++;
						Debug.LogWarning("Allocated and filled: " + i + " mBytes");
						System.Threading.Thread.Sleep(10);
					}
				}catch(SystemException e)
				{
					Debug.LogWarning(e.ToString());
				}
				break;
			case GPU_TEX_MEM:
				List<Texture2D> textures = new List<Texture2D>();

				//use a8 texture format to decrease created data 
				try
				{
					int i = 0;
					while (true)
					{
						// Alpha8 uses one byte per pixel and no mip chain is requested, so each
						// texture is one megabyte of pixel data.
						Texture2D tex = new Texture2D(BENCH_CHUNK_SIZE_LINEAR, BENCH_CHUNK_SIZE_LINEAR, TextureFormat.Alpha8, false, false);
						//fill texture and extend to tex array
						for (int j = 0; j < BENCH_CHUNK_SIZE_LINEAR; j++)
						{
							for (int k = 0; k < BENCH_CHUNK_SIZE_LINEAR; k++)
							{
								tex.SetPixel(k, j, new Color(1, 1, 1));	
							}
						}
						// With makeNoLongerReadable set to true, Apply uploads the pixels and
						// drops the script-side copy, so the texture can no longer be read or
						// written from script.
						tex.Apply(false, true);
						textures.Add(tex);
						i++;
						Debug.LogWarning("Textures allocated and filled(A8 fmt ): " + i + " mBytes");
					}

				}catch(SystemException e)
				{
					Debug.LogWarning(e.ToString());
				}

				break;

			case GPU_DYN_TEX_MEM:
				List<RenderTexture> rendertextures = new List<RenderTexture>();
				try
				{
					int rtindex = 0;
					while (true)
					{
						// 512 x 512 pixels in ARGB32 at four bytes each is 1,048,576 bytes, so
						// each texture is one megabyte with no depth buffer. MAX_TEXTURES_TO_LOAD
						// serves here as the edge length.
						RenderTexture rt = new RenderTexture(MAX_TEXTURES_TO_LOAD,MAX_TEXTURES_TO_LOAD, 0, RenderTextureFormat.ARGB32);
						if (!rt.Create() || !rt.IsCreated())
						{
							Debug.LogWarning("Can't create dynamic texture( why??? )");
							break;
						}
						// The check runs after creation, so 2501 textures (rtindex 0 through 2500)
						// are kept.
						if(rtindex > 2500)
						{
							break;
						}
						else
						{
							rendertextures.Add(rt);
						}
						
						rtindex++;
						Debug.LogWarning("Textures allocated and filled(ARGB32 fmt ): " + rtindex + " mBytes");
					}

				}catch(SystemException e)
				{
					Debug.LogWarning(e.ToString());
				}

				break;
			case GPU_LOADED_TEX_MEM:
				//jpg/argb32 instead of a8 compressed, use prebuilded texture to avoid any quality loss with SetPixel op.
				List<Texture2D> loaded_textures = new List<Texture2D>();

				try
				{
					int i = 0;
					while (true)
					{
						
						//try to load texture , in theory we can create Texture2d with argb32 too
						Texture2D ltex = (Texture2D)Resources.Load("1024x1024_" + i);
						if (ltex == null)
						{
							Debug.LogError("can't load texture from resources , perhaps you need to generate it at first at editor");
							return;
						}
						loaded_textures.Add(ltex);
						
						i++;
						Debug.LogWarning("Textures allocated and filled(ARGB32 fmt ): " + i + " mBytes");
						// This caps the run at indices 0 through 511.
						if (i >= MAX_TEXTURES_TO_LOAD)
						{
							break;
						}
					}

				}catch(SystemException e)
				{
					Debug.LogWarning(e.ToString());
				}
				
				break;
		}
	}
	
	
	
	void Update()
	{
	}
	
	
}
