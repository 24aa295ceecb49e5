/*
 * Mirrors native avatar data so messages, components, render parts, poses and assets can be
 * marshalled between unmanaged memory and managed code. IntPtr fields stay raw native pointers for
 * the caller to follow, while nested structs and fixed 64-slot arrays sit inline. Several enums
 * end with a Count equal to the number of values before it, and the Flags enums combine as bit
 * masks.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public delegate void assetLoadedCallback(OvrAvatarAsset asset);

public delegate void specificationCallback(IntPtr specification);

public enum ovrAvatarAssetType
{
	Mesh = 0,
	Texture = 1,
	Pose = 2,
	Material = 3,
	Count = 4,
}

/// <summary>
/// Without StructLayout, C# structs default to sequential layout, so the field order here sets the
/// marshalled layout.
/// </summary>
public struct ovrAvatarBaseComponent
{
	public Vector3 basePosition;
	public IntPtr renderComponent;
}

public struct ovrAvatarBodyComponent
{
	public ovrAvatarTransform leftEyeTransform;
	public ovrAvatarTransform rightEyeTransform;
	public ovrAvatarTransform centerEyeTransform;
	public IntPtr renderComponent;
}

public enum ovrAvatarBodyPartType
{
	Body = 0,
	Clothing = 1,
	Eyewear = 2,
	Hair = 3,
	Beard = 4,
}

[Flags]
public enum ovrAvatarButton
{
	One = 1,
	Two = 2,
	Three = 4,
	Joystick = 8,
}

[Flags]
public enum ovrAvatarCapabilities
{
	Body = 1,
	Hands = 2,
	Base = 4,
	/// <summary>
	/// Value 8 is skipped, so BodyTilt is 16.
	/// </summary>
	BodyTilt = 16,
	/// <summary>
	/// All is -1 with every bit set, so masking it with any flag, for example -1 &amp; 16, gives
	/// that flag back.
	/// </summary>
	All = -1,
}

public struct ovrAvatarComponent
{
	public ovrAvatarTransform transform;
	public uint renderPartCount;
	public IntPtr renderParts;
	/// <summary>
	/// LPStr marshals name from a pointer to a null-terminated ANSI string.
	/// </summary>
	[MarshalAs(UnmanagedType.LPStr)]
	public string name;
}

public struct ovrAvatarControllerComponent
{
	public ovrAvatarHandInputState inputState;
	public IntPtr renderComponent;
}

public struct ovrAvatarHandComponent
{
	public ovrAvatarHandInputState inputState;
	public IntPtr renderComponent;
}

public enum ovrAvatarHandGesture
{
	Default = 0,
	GripSphere = 1,
	GripCube = 2,
	Count = 3,
}

public enum ovrAvatarMaterialLayerBlendMode
{
	Add = 0,
	Multiply = 1,
	Count = 2,
}

public enum ovrAvatarMaterialLayerSampleMode
{
	Color = 0,
	Texture = 1,
	TextureSingleChannel = 2,
	Parallax = 3,
	Count = 4,
}

public enum ovrAvatarMaterialMaskType
{
	None = 0,
	Positional = 1,
	ViewReflection = 2,
	Fresnel = 3,
	Pulse = 4,
	Count = 5,
}

public struct ovrAvatarMeshAssetData
{
	public uint vertexCount;
	public IntPtr vertexBuffer;
	public uint indexCount;
	public IntPtr indexBuffer;
	/// <summary>
	/// Embedded by value, so this struct carries the whole 64-slot pose inline.
	/// </summary>
	public ovrAvatarSkinnedMeshPose skinnedBindPose;
}

public enum ovrAvatarMessageType
{
	AvatarSpecification = 0,
	AssetLoaded = 1,
	Count = 2,
}

public struct ovrAvatarMessage_AssetLoaded
{
	public ulong assetID;
	public IntPtr asset;
}

public struct ovrAvatarMessage_AvatarSpecification
{
	public IntPtr avatarSpec;
	public ulong oculusUserID;
}

public enum ovrAvatarRenderPartType
{
	SkinnedMeshRender = 0,
	SkinnedMeshRenderPBS = 1,
	ProjectorRender = 2,
	Count = 3,
}

public struct ovrAvatarRenderPart_ProjectorRender
{
	public ovrAvatarTransform localTransform;
	public uint componentIndex;
	public uint renderPartIndex;
	public ovrAvatarMaterialState materialState;
}

public struct ovrAvatarRenderPart_SkinnedMeshRender
{
	public ovrAvatarTransform localTransform;
	public ovrAvatarVisibilityFlags visibilityMask;
	public ulong meshAssetID;
	public ovrAvatarMaterialState materialState;
	public ovrAvatarSkinnedMeshPose skinnedPose;
}

/// <summary>
/// Unlike SkinnedMeshRender, it carries two texture asset IDs in place of a material state.
/// </summary>
public struct ovrAvatarRenderPart_SkinnedMeshRenderPBS
{
	public ovrAvatarTransform localTransform;
	public ovrAvatarVisibilityFlags visibilityMask;
	public ulong meshAssetID;
	public ulong albedoTextureAssetID;
	public ulong surfaceTextureAssetID;
	public ovrAvatarSkinnedMeshPose skinnedPose;
}

public struct ovrAvatarSkinnedMeshPose
{
	public uint jointCount;
	/// <summary>
	/// ByValArray with SizeConst 64 lays out exactly 64 elements inline whatever jointCount holds,
	/// and marshalling to native throws if the managed array length differs.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
	public ovrAvatarTransform[] jointTransform;
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
	public int[] jointParents;
	/// <summary>
	/// Names stay raw pointers, unlike the LPStr name in ovrAvatarComponent.
	/// </summary>
	[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
	public IntPtr[] jointNames;
}

public struct ovrAvatarTextureAssetData
{
	public ovrAvatarTextureFormat format;
	public uint sizeX;
	public uint sizeY;
	public uint mipCount;
	public ulong textureDataSize;
	public IntPtr textureData;
}

public enum ovrAvatarTextureFormat
{
	RGB24 = 0,
	DXT1 = 1,
	DXT5 = 2,
	ASTC_RGB_6x6 = 3,
	Count = 4,
}

[Flags]
public enum ovrAvatarTouch
{
	One = 1,
	Two = 2,
	Joystick = 4,
	ThumbRest = 8,
	Index = 16,
	/// <summary>
	/// 32 is skipped, so Pointing is 64; Index with ThumbUp gives 144.
	/// </summary>
	Pointing = 64,
	ThumbUp = 128,
}

/// <summary>
/// A default instance has zero scale and an all-zero quaternion, not the identity rotation.
/// </summary>
public struct ovrAvatarTransform
{
	public Vector3 position;
	public Quaternion orientation;
	public Vector3 scale;
}

[Flags]
public enum ovrAvatarVisibilityFlags
{
	/// <summary>
	/// Combined in visibilityMask; FirstPerson with ThirdPerson gives 3.
	/// </summary>
	FirstPerson = 1,
	ThirdPerson = 2,
	SelfOccluding = 4,
}
