/*
 * Fetches a GAF textures resource from the asset bundle manager as a lower-cased cache path.
 */
using UnityEngine;
using System;
using GAF.Core;
using HatchWrapper;
using GAFInternal.Core;
using GAFInternal.Assets;
using GAFInternal.Data;

public class GAFResourceLoader : MonoBehaviour
{
		private const string        resourcePath = "Assets/GAF/Resources/Cache/";


		public GAFTexturesResourceInternal getResource(string _ResourceName)
	{

			GAFTexturesResourceInternal texturesResource;
				
				// Example: "Hero" becomes "assets/gaf/resources/cache/hero.asset". The `as` cast
				// yields null on a type mismatch.
				texturesResource = (HatchAssetBundlesManager.Instance.GetResource((resourcePath + _ResourceName + ".asset").ToLower(), false) as  GAFTexturesResourceInternal);
				
		return texturesResource;


	}

	private void Awake()
	{
	}
		
	}
