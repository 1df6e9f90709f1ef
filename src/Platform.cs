/*
 * Edit-mode and runtime support for a level platform built from tile sprites. In the editor,
 * Update watches a set of inspector flags, runs the matching tool once and clears the flag. The
 * tools generate tiles, collect child meshes into m_BlockList, attach a checkpoint child and a
 * BoxCollider, size that collider, swap sprites, level tiles and tag walkable tiles. Generation
 * chains further work by raising other flags, which Update handles on a later frame. At play time
 * the platform only registers a decision point, computed in Awake, with AIManager in Start.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;


[ExecuteInEditMode]
public class Platform : MonoBehaviour {
	
	/// <summary>
	/// Child whose x position marks the far end of the collider and anchors the AI decision point.
	/// The attach and out-of-screen steps create it at the world origin when it is missing.
	/// </summary>
	public GameObject m_OutOfScreenCheckObject;
	
	private Mesh m_Mesh;
	public GameObject m_FallTrigger;
	public bool m_bArrangebyRederer=false;
	/// <summary>
	/// One-shot editor trigger for RecalculateCollider. The attach step sets it so that the new
	/// collider is sized later in the same Update.
	/// </summary>
	public bool m_bRecalculateCollider=false;

	/// <summary>
	/// Rebuilt by PopulateChildMeshes. The levelling, sprite-replacement and walkable steps read
	/// only this list, so they see new tiles only after it is repopulated.
	/// </summary>
	public List<GameObject> m_BlockList = new List<GameObject>();
	public SortedList<float,Transform> m_SortedBlockList = new SortedList<float, Transform>();


	private Transform m_MaxGo;
	
	public bool m_bPopulateChildMeshes=false;
	public bool m_bCalculateOutOfScreenPoint=false;
	public bool m_bAttachPlatformComponents=false;
	public tk2dSpriteCollection m_PlatformTileCollection;

	private float m_fSavedCheckTime=0;
	/// <summary>
	/// Start overwrites any inspector value with 2.
	/// </summary>
	public float m_fCheckInterval=2;
	
	public float m_fMoveSpeed=0;
	
	
	private Vector3 m_vDecisionPoint;
	
	/// <summary>
	/// Awake resets this to 500 before deriving the decision point.
	/// </summary>
	public float m_fDecisionMakingDistance;
	
	/// <summary>
	/// Number of tiles the generate step adds after the template sprite; zero adds none.
	/// </summary>
	public int m_iLengthInBlocks = 0;

	public bool m_GeneratePlatform=false;

	public string m_CurrentSpriteName;
	public string m_ReplaceSpriteName;
	public bool m_ReplaceSpritesWithName=false;

	public bool m_FixYPosition=false;
	
	public bool m_MakeTilesWalkable = false;

    public bool m_UseTilePrefabs = false;

	void Awake(){
		
		m_fDecisionMakingDistance = 500.0f;
        Messenger.AddListener<GameObject>("ManagerInitiated", ManagerInitialized);

		// The point sits m_fDecisionMakingDistance units toward negative x, so a platform at x
		// 1000 gets a point at x 500. It uses the position at Awake time, so later moves do not
		// update it.
		m_vDecisionPoint = this.transform.position + (Vector3.left*m_fDecisionMakingDistance);
        
    }

    void ManagerInitialized(GameObject arg1)
    {
        
    }

	void Start(){

		m_fCheckInterval = 2.0f;

        if (Application.isPlaying)
        {

            // Instantiate the decision making point
            if (m_OutOfScreenCheckObject != null)
            {
                // Runs only in play mode and only when a checkpoint object exists.
                // m_vDecisionPoint is already set because Awake runs before Start.
                AIManager.instance.m_ListofDecisionMakingPoints.Add(new DecisionMakingPoint(m_vDecisionPoint, m_OutOfScreenCheckObject.transform, ObjectType.PlatformCheckPoint));
            }
           
        }
    }
	void Update(){
		
		// Everything below is editor tooling. The order of these blocks decides whether a flag
		// raised by an earlier step is handled in the same call or in the next one.
		if(!Application.isPlaying){
			if(m_OutOfScreenCheckObject!=null){
				// Renamed every editor frame so the checkpoint keeps following the platform's
				// name.
				m_OutOfScreenCheckObject.name = gameObject.name + "Checkpoint";
			}
			if(m_bAttachPlatformComponents){
				
				if(m_OutOfScreenCheckObject == null){
					GameObject newObj = new GameObject("OutOfScreen");
					m_OutOfScreenCheckObject = newObj;
					newObj.transform.parent = transform;
					// Setting position rather than localPosition puts the new child at the world
					// origin, which RecalculateCollider then measures against.
					newObj.transform.position = Vector3.zero;
				}
				if( GetComponent<BoxCollider>() ==null){
					gameObject.AddComponent(typeof(BoxCollider));
				}
				// Raised here so that the collider block further down sizes the new BoxCollider in
				// this same call.
				m_bRecalculateCollider = true;
					
				m_bAttachPlatformComponents = false;
			}
			
			if(m_bPopulateChildMeshes){
				PopulateChildMeshes();
				m_bPopulateChildMeshes=false;
			}
			
			if(m_MakeTilesWalkable){
				MakeTilesWalkable();
				m_MakeTilesWalkable = false;
			}

            if (m_UseTilePrefabs)
            {
                UseTilePrefabs();
                m_UseTilePrefabs = false;
            }
			
			// Runs only when blocks are present, and only guarantees that a checkpoint object
			// exists; no position is computed here.
			if(m_BlockList.Count>0 && m_bCalculateOutOfScreenPoint){
				if(m_OutOfScreenCheckObject == null){
					GameObject newObj = new GameObject("OutOfScreen");
					m_OutOfScreenCheckObject = newObj;
					newObj.transform.parent = transform;
					newObj.transform.position = Vector3.zero;
				}
				
				
				
				m_bCalculateOutOfScreenPoint= false;
			}
			
			if(m_bRecalculateCollider){
				RecalculateCollider();
				m_bRecalculateCollider = false;
			}
			
			if(m_GeneratePlatform){
				tk2dSprite sprite = this.GetComponent<tk2dSprite>();
				tk2dSpriteDefinition sampleSpriteDef = sprite.GetCurrentSpriteDef();
				
				
				//get the environment category
				string envCategory = string.Empty;
				string platformsize = string.Empty;
				string category = string.Empty;
				
				// The template sprite's name picks the tile set, and the first of Jungle, Bluefall
				// or Urban that it contains wins. With none of them the step is cancelled, and the
				// return also skips the remaining editor steps for this frame.
				Util.Log("platform sprite bounds : " + sampleSpriteDef.name);
				if(sampleSpriteDef.name.Contains("Jungle")){
					envCategory = "Jungle";
				}
				else if(sampleSpriteDef.name.Contains("Bluefall")){
					envCategory = "Bluefall";
				}
				else if(sampleSpriteDef.name.Contains("Urban")){
					envCategory = "Urban";
				}
				else{
					Util.Log("The current selected sprite doesnt belongs to the platform sprite collection - Change the Sprite Collection to the PlatformSprites In sprite properties");
					m_GeneratePlatform= false;
					return;
				}
				
				// A name containing both size words ends up Large because that check runs second;
				// with neither word the size part is empty. For example, a name containing Jungle
				// and Short gives category JungleMidShort.
				if(sampleSpriteDef.name.Contains("Short")){
					platformsize = "Short";
				}
				if(sampleSpriteDef.name.Contains("Large")){
					platformsize = "Large";
				}
				
				category = envCategory + "Mid" + platformsize;
				
				Util.Log("the size of the sprite : " + sprite.GetBounds().max.x);
				
				for(int i=0;i<m_iLengthInBlocks;i++){
					GameObject newTile = new GameObject("tile"+i);
					
					newTile.transform.parent = transform;
					newTile.transform.position = Vector3.zero;
					newTile.transform.localEulerAngles = Vector3.zero;
					
					// Tiles are laid end to end after the template, using its bounds' max x as the
					// step. With a max x of 64, tile0 sits at 64 and tile1 at 128.
					newTile.transform.localPosition = new Vector3((i+1)*sprite.GetBounds().max.x, 0,0);
					
					newTile.AddComponent(typeof(tk2dSprite));
					
					newTile.GetComponent<tk2dSprite>().SetSprite(sprite.Collection, sprite.GetSpriteIdByName(category));
				}
				
				// These flags are checked earlier in Update, so collecting the meshes, creating
				// the checkpoint and collider, and sizing the collider all happen on the next
				// editor frame.
				m_GeneratePlatform= false;
				m_bPopulateChildMeshes = true;
				m_bCalculateOutOfScreenPoint = true;
				m_bAttachPlatformComponents = true;
			}
			
			if (m_ReplaceSpritesWithName) {
				ReplaceSpritesWithName();
				
				// Both names are cleared, so a new swap needs them entered again.
				m_CurrentSpriteName = string.Empty;
				m_ReplaceSpriteName = string.Empty;
				m_ReplaceSpritesWithName = false;
			}


			if(m_FixYPosition){
				
				foreach(GameObject temp in m_BlockList){
					if(temp!=null && temp.GetComponent<tk2dSprite>() != null){
						tk2dSpriteDefinition def = temp.GetComponent<tk2dSprite>().CurrentSprite;

						// Only middle and end pieces of either size are snapped to local y 0.
						// Matching ignores case, and x and z are kept.
						if(def.name.ToLower().Contains("midlarge") || def.name.ToLower().Contains("endlarge") || def.name.ToLower().Contains("midshort") || def.name.ToLower().Contains("endshort")){
							temp.transform.localPosition = new Vector3(temp.transform.localPosition.x,0,temp.transform.localPosition.z);
						}
					}
				}


				m_FixYPosition= false;
			}
								
		}
	}
	
	void ScreenPointCheck (){
		
		// Destroys the whole platform once its checkpoint is left of the main camera's view, that
		// is, at a viewport x below 0.
		if (Camera.main.WorldToViewportPoint(m_OutOfScreenCheckObject.transform.position).x < 0)
		{	
			Destroy( gameObject );
		}
	}
    void GameSpeedChanged(float speedChange) {
		
	}
	
	void DisableCollider(){
		
		// Assumes a Collider is attached; EnableCollider below reverses this.
		GetComponent<Collider>().enabled = false;
	}
	
	void EnableCollider(){
		GetComponent<Collider>().enabled = true;
	}
	
	public void PopulateChildMeshes(){
		
		m_BlockList.Clear();

		// GetComponentsInChildren includes this object's own MeshRenderer and skips inactive
		// children. The list is cleared first, so repeated runs do not duplicate entries.
		MeshRenderer[] mesh = this.GetComponentsInChildren<MeshRenderer>();
		if(mesh.Length>0){
			for(int i=0;i<mesh.Length;i++){
				mesh[i].castShadows = false;
				mesh[i].receiveShadows = false;
				mesh[i].gameObject.isStatic = true;
				m_BlockList.Add(mesh[i].gameObject);
			}
		}
	}

	void StartPosition () {
		
		
		// Both tween starters do nothing when their tween component is absent; Play(true) runs the
		// tween forward.
		TweenPosition tempTweenPosition = GetComponent<TweenPosition>();
		if(tempTweenPosition!=null){
			tempTweenPosition.enabled = true;
			tempTweenPosition.Play(true);
		}
	}
	
	void StartRotation(){
		
		TweenRotation tempTweenRotation = GetComponent<TweenRotation>();
		if(tempTweenRotation!=null){
			tempTweenRotation.enabled = true;
			tempTweenRotation.Play(true);
		}
		
	}
	
	void RecalculateCollider(){
		
		//get the farthest distance from the check point check point offsetfrom the platform
		float distance =  Mathf.Abs(transform.position.x - m_OutOfScreenCheckObject.transform.position.x);
		
		//assign the distance to the collider
		GetComponent<BoxCollider>().size = new Vector3(distance,188.0f,60.0f);
		// Centring the box at half the width makes it run from the pivot to distance along local
		// x. A pivot at x 800 with the checkpoint at 0 gives size 800 and centre 400. This needs a
		// BoxCollider and the checkpoint object, which the attach step supplies.
		GetComponent<BoxCollider>().center = new Vector3 (distance*0.5f,0,0);
		
		m_bRecalculateCollider = false;
	}
	
	void ReplaceSpritesWithName(){
		if(!string.IsNullOrEmpty(m_ReplaceSpriteName) && m_ReplaceSpritesWithName){
			// Sprite ids are resolved through the first block's sprite, so the list must be
			// non-empty and all blocks must share its collection for the ids to match. Only blocks
			// currently showing the current id are swapped.
			int current = m_BlockList[0].GetComponent<tk2dSprite>().GetSpriteIdByName(m_CurrentSpriteName);
			int replace = m_BlockList[0].GetComponent<tk2dSprite>().GetSpriteIdByName(m_ReplaceSpriteName);

			foreach(GameObject temp in m_BlockList){
				tk2dSprite tempSprite = temp.GetComponent<tk2dSprite>();
				if(tempSprite.spriteId == current){
					tempSprite.SetSprite(tempSprite.Collection, replace);
				}
			}
		}
	}
	
	/// <summary>
	/// Tags each block Walkable unless another block overlaps its top span horizontally and sits
	/// higher. Blocks without a MeshRenderer become Untagged and are skipped, and such neighbours
	/// are ignored too. Every pair is compared, so the cost grows with the square of the block
	/// count.
	/// </summary>
	void MakeTilesWalkable(){
		foreach(GameObject temp in m_BlockList){
			
			MeshRenderer tempRenderer = temp.GetComponent<MeshRenderer>();
			if(tempRenderer == null){
				temp.tag = "Untagged";
				continue;
			}
			else{
				temp.tag = "Walkable";
			}
			Vector3 rendererCenter = tempRenderer.bounds.center;
			float tempZ = temp.transform.rotation.eulerAngles.z;
			
			// Vector3.left times a negative width points right, so the span starts 0.45 widths
			// right of the pivot and covers 0.9 widths.
			Vector3 topCornerLeft = temp.transform.position + (Vector3.left*(-tempRenderer.bounds.size.x*0.45f));
			Vector3 topCornerRight = topCornerLeft + new Vector3(tempRenderer.bounds.size.x*0.9f,0,0);
			
			// eulerAngles.z lies in 0 to 360, so a tilt of -10 degrees reads 350 and also counts.
			// The span corners are then rotated about the renderer centre by minus that angle.
			if(tempZ>1){
				topCornerLeft = new Vector3(rendererCenter.x +  (topCornerLeft.x - rendererCenter.x) * Mathf.Cos(tempZ*Mathf.Deg2Rad) + (topCornerLeft.y-rendererCenter.y) * Mathf.Sin(tempZ*Mathf.Deg2Rad),
				                            rendererCenter.y -  (topCornerLeft.x - rendererCenter.x)*Mathf.Sin(tempZ*Mathf.Deg2Rad) + (topCornerLeft.y-rendererCenter.y)*Mathf.Cos(tempZ*Mathf.Deg2Rad),
				                            0);
				topCornerRight = new Vector3(rendererCenter.x +  (topCornerRight.x - rendererCenter.x) * Mathf.Cos(tempZ*Mathf.Deg2Rad) + (topCornerRight.y-rendererCenter.y) * Mathf.Sin(tempZ*Mathf.Deg2Rad),
				                             rendererCenter.y -  (topCornerRight.x - rendererCenter.x)*Mathf.Sin(tempZ*Mathf.Deg2Rad) + (topCornerRight.y-rendererCenter.y)*Mathf.Cos(tempZ*Mathf.Deg2Rad),
				                             0);
				   
			}
			
			//now walk through each block and see if there is any blocks offsetted by a value of 31.25 units so that the platform can be walked on
			//if the y position of the block is higher than the current block then the current block snot walakble as it has something higher than it
			
			foreach(GameObject tempBlock in m_BlockList){
				
				if(temp == tempBlock){
					continue;
				}
				
				MeshRenderer tempAdjacent = tempBlock.GetComponent<MeshRenderer>();
				if(tempAdjacent == null){
					continue;
				}
				rendererCenter = tempAdjacent.bounds.center;
				
				float tempZ1 = tempBlock.transform.rotation.eulerAngles.z;
				Vector3 topCornerLeft1 = tempBlock.transform.position + (Vector3.left*(-tempAdjacent.bounds.size.x*0.45f));
				Vector3 topCornerRight1 =  topCornerLeft1 + new Vector3(tempAdjacent.bounds.size.x*0.9f,0,0);
				
				if(tempZ1>1){
					topCornerLeft1 = new Vector3(rendererCenter.x +  (topCornerLeft1.x - rendererCenter.x) * Mathf.Cos(tempZ1*Mathf.Deg2Rad) + (topCornerLeft1.y-rendererCenter.y) * Mathf.Sin(tempZ1*Mathf.Deg2Rad),
					                             rendererCenter.y -  (topCornerLeft1.x - rendererCenter.x)*Mathf.Sin(tempZ1*Mathf.Deg2Rad) + (topCornerLeft1.y-rendererCenter.y)*Mathf.Cos(tempZ1*Mathf.Deg2Rad),
					                             0);
					topCornerRight1 = new Vector3(rendererCenter.x +  (topCornerRight1.x - rendererCenter.x) * Mathf.Cos(tempZ1*Mathf.Deg2Rad) + (topCornerRight1.y-rendererCenter.y) * Mathf.Sin(tempZ1*Mathf.Deg2Rad),
					                              rendererCenter.y -  (topCornerRight1.x - rendererCenter.x)*Mathf.Sin(tempZ1*Mathf.Deg2Rad) + (topCornerRight1.y-rendererCenter.y)*Mathf.Cos(tempZ1*Mathf.Deg2Rad),
					                              0);
				}
				
				//its found a block under the current block.. so dont process the current block
				//for theheight part , if there is a slight difference dont do anythinjg
				if((topCornerLeft1.x>topCornerLeft.x && topCornerLeft1.x < topCornerRight.x) || (topCornerRight1.x>topCornerLeft.x && topCornerRight1.x<topCornerRight.x)){


					// An overlap needs a neighbour corner strictly inside this span. When either
					// block is tilted, this block's height is raised by half its renderer height
					// before the comparison. For example, an untilted block at y 0 with an
					// overlapping neighbour at y 40 becomes Untagged, and the break stops the
					// search.
					float currentHeight = temp.transform.position.y;
					if(tempZ1>1 || tempZ>1){
						currentHeight+= tempRenderer.bounds.size.y*0.5f;
					}
					if(tempBlock.transform.position.y>currentHeight){
						temp.tag = "Untagged";
						break;
					}
					
				}
				
			}
		}
	}


    void UseTilePrefabs()
    {

        
    }

}
