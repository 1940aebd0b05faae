/*
 * Builds and queries a hex-grid model of the battlefield held in static arrays, and runs the
 * movement, spawning, line-of-sight and path searches over it. Start sizes the grid from a colour
 * texture, samples each hex's ground height by raycast and classifies each hex as a map object
 * type. The static lookup tables then turn that type into move cost, armor, sound and other
 * values. Hexes use cube coordinates whose x and y select the array slot x+y*sizeX, so Start must
 * allocate the arrays before any query. HexesToMove, HexesSpawnable and the label fillers share
 * the aps and labels scratch arrays, each clearing them first, so a result stays valid only until
 * the next search.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class Map : MonoBehaviour {
	[System.NonSerialized]
	public static int maxL=300000;

	public Texture2D tex;
	public GameObject forestBuilder;
	public GameObject terrain;
	public bool water = true;
	public Color moveHexColor = new Color(0.47058824f, 0.47058824f, 0.47058824f, 0.5f);
	public bool useWaterHexColor;
	public Color waterHexColor = new Color(0.47058824f, 0.47058824f, 0.47058824f, 0.5f);
	[HideInInspector]
	public string colorSetupMaterial = string.Empty;

	[System.NonSerialized]
	protected static int[] map;
	[System.NonSerialized]
	static int[] mapArmor;
	[System.NonSerialized]
	static float[] mapH;
	[System.NonSerialized]
	protected static uint[] labels;
	[System.NonSerialized]
	static int[] aps;
	[System.NonSerialized]
	public static Map instance;
	[System.NonSerialized]
	public static int layerMask;
	[System.NonSerialized]
	public static int layerMaskWall;
	
	/// <summary>
	/// These per-terrain tables are indexed by (int)eMapObject, so each needs one entry per enum
	/// value, in enum order.
	/// </summary>
	[System.NonSerialized]
	public static  int[] soundOffset = {0,1,1,0,1,1,0,1,1,1,1};
	[System.NonSerialized]
	public static float[] spreadMul = {1,1,1,1,1,1,0.6f,0.6f,1,0.6f,0.6f};
	[System.NonSerialized]
	public static  int[] addArrowH ={0, 5, 0, 0, 8, 0, 0, 0, 8, 0, 0};
	[System.NonSerialized]
	public static int[] blockCharge = {0,1,0,0,1,0,1,1,1,0,1};
	[System.NonSerialized]
	public static int[] canAttack = {1,1,1,1,0,0,1,1,0,1,1};
	[System.NonSerialized]
	public static int[] armor = {0,30,0,0,0,0,50,0,0,0,10};
	/// <summary>
	/// Rows are indexed by (int)eUnitType and columns by (int)eMapObject; maxL marks terrain that
	/// unit type cannot enter.
	/// </summary>
	[System.NonSerialized]
	public static int[][] cost = new int[][]{
		 new int[11]{3,4,2,maxL,maxL,maxL,3,3,maxL,2,2,},
		 new int[11]{3,maxL,2,4,maxL,maxL,maxL,maxL,maxL,3,maxL,},
		 new int[11]{3,maxL,1,maxL,maxL,maxL,maxL,maxL,maxL,1,1,},
		 new int[11]{3,4,2,maxL,maxL,maxL,3,3,maxL,2,2,},
		 new int[11]{3,3,3,maxL,maxL,maxL,3,3,maxL,3,3,},
		 new int[11]{3,maxL,3,maxL,maxL,maxL,3,3,maxL,3,3,},
		 new int[11]{3,4,2,maxL,maxL,maxL,3,3,maxL,2,2,},
		 new int[11]{3,2,2,maxL,maxL,maxL,3,3,maxL,2,2,},
		 new int[11]{maxL,maxL,maxL,3,maxL,maxL,maxL,maxL,maxL,maxL,maxL,},
		 new int[11]{3,2,2,maxL,maxL,maxL,maxL,maxL,maxL,3,maxL,},
		 new int[11]{2,2,2,2,maxL,2,maxL,2,maxL,2,2,},
		 new int[11]{3,4,3,maxL,maxL,maxL,3,maxL,maxL,maxL,maxL,},
		 new int[11]{3,3,3,3,maxL,3,maxL,3,maxL,3,2,},
		 new int[11]{3,3,3,3,maxL,maxL,3,3,maxL,3,3,}
	};
	[System.NonSerialized]
	public static  int typeArmy = 3;
///hex-grid stuff
	[System.NonSerialized]
	public static float cellSize = 5f*Mathf.Sqrt(3)/3;
	[System.NonSerialized]
	public static float cellSizeX = 5f;
	[System.NonSerialized]
	public static float cellSizeY = cellSizeX*Mathf.Sqrt(3)/2;
	[System.NonSerialized]
	public static int sizeX = 25;
	[System.NonSerialized]
	public static int sizeY = 25;
	/// <summary>
	/// Largest height step a walking unit can cross, and the largest eye-height gap at which
	/// adjacent hexes can see each other.
	/// </summary>
	[System.NonSerialized]
	public static float maxHDiff = 2.5f;
	[System.NonSerialized]
	public static float maxHDiffConnectedWall = 10f;
	/// <summary>
	/// Offsets to the six neighbours. Each offset sums to zero, which keeps x+y+z=0. Direction(i)
	/// indexes this array directly, so i must be 0 to 5.
	/// </summary>
	[System.NonSerialized]
	static Vector3[] cube_directions ={
		new Vector3(1,  -1,  0),
		new Vector3(1,   0, -1),
		new Vector3(0,   1, -1),
		new Vector3(-1,  1,  0),
		new Vector3(-1,  0,  1),
		new Vector3(0,  -1,  1)};
	/// <summary>
	/// These getters read the instance set in Awake, so they need Awake to have run.
	/// </summary>
	public static Color GetMoveHexColor(){
		return instance.moveHexColor;
	}
	public static Color GetWaterHexColor(){
		return instance.waterHexColor;
	}
	public static bool ShouldUseWaterHexColor(){
		return instance.useWaterHexColor;
	}

	public void Awake (){
		instance = this;
	}
	/// <summary>
	/// Runs as a coroutine. The terrain receives its height map and Init before any height is
	/// sampled. sizeX and sizeY are taken from the texture before the arrays are allocated, so a W
	/// by H texture gives W*H hexes.
	/// </summary>
	public IEnumerator Start (){
		if(tex){
			terrain.SendMessage("SetHMap",tex);
			if(MultiplayerGame.instance){
				int rseed=MultiplayerGame.instance.Rand()+1;
				terrain.SendMessage("InitGenerationSeed",rseed);
			}
			terrain.SendMessage("Init");
			Map.sizeX=tex.width;
			Map.sizeY=tex.height;
		}
		if(!terrain.GetComponent(typeof(ChangeTerrainTexture)))
			terrain.AddComponent(typeof(ChangeTerrainTexture));
		// Allocation replaces any previous grid; without a texture the default 25 by 25 size is
		// used.
		Map.map=new int[sizeX*sizeY];
		Map.mapH=new float[sizeX*sizeY];
		Map.mapArmor=new int[sizeX*sizeY];
		Map.labels=new uint[sizeX*sizeY];
		Map.aps=new int[sizeX*sizeY];
		for(int x=0;x<sizeX;x++){
			for(int y=0;y<sizeY;y++){
				mapH[x+y*sizeX]=Map.GetH(Cube2World(new Vector3(x,y,-x-y)));
				mapArmor[x+y*sizeX]=0;
				// The outer ring of hexes is set to noMove and takes no texture class.
				if(x==0 || y==0 || x==sizeX-1 || y==sizeY-1){
					Set(x,y,eMapObject.noMove);
					continue;
				}
				// The texture colour picks the terrain. Strong green clears blue, and any
				// remaining blue clears green, so a pixel maps to exactly one class. Low red is
				// read as water only when water is true. Without a texture the hex stays empty.
				if(!tex) continue;
				Color c= tex.GetPixel(x,y);
				if(c.g>0.8f) c.b=0;
				if(c.b>0 && c.g>0) c.g=0;
				if(water && c.r<0.1f)Set(x,y,eMapObject.water);
				else if (c.b>0.8f)Set(x,y,eMapObject.noMoveNoShoot);
				else if (c.b>0.3f)Set(x,y,eMapObject.noMove);
				else if (c.g>0.8f)Set(x,y,eMapObject.road);
				else if (c.g>0.3f)Set(x,y,eMapObject.forest);
				else Set (x,y,eMapObject.empty);
			}
		}
		// Each yield lets a frame pass before the terrain places rocks and before the forest
		// builder runs.
		yield return null;
		terrain.SendMessage("GenerateRockOnSlopes");
		yield return null;
		if(forestBuilder)
			forestBuilder.SendMessage("Init");
	}
	/// <summary>
	/// Returns the cost to enter the hex at pos. Off-grid positions read as noMove through Get. In
	/// a multiplayer game, lift and stairs hexes use row 3's cost for calvary and unicorn and are
	/// closed (maxL) to bigMonster and vehicle. Every other case uses the unit type's own row.
	/// </summary>
	public static int GetMoveCost(Vector3 pos,eUnitType type){
		eMapObject t=Get(pos);
		if (MultiplayerGame.instance && (t==eMapObject.lift||t==eMapObject.stairs)){
			if(type==eUnitType.calvary ||type==eUnitType.unicorn)
				return Map.cost[3][(int)t];
			else if(type==eUnitType.bigMonster)
				return maxL;
			else if(type==eUnitType.vehicle)
				return maxL;
		}
		return Map.cost[(int)type][(int)t];
	}
	public static void Set(Vector3 pos,eMapObject t){
		instance.Set((int)pos.x,(int)pos.y,t);
	}
	public static void SetShadow(Vector3 pos,float v){
		instance.terrain.SendMessage("SetShadow",new Vector3(pos.x,pos.y,v));
	}
	/// <summary>
	/// Ignored until Start has allocated the grid.
	/// </summary>
	public void SetGroundRock(Vector2 pos){
		if (Map.map==null)return;
		Set((int)pos.x,(int)pos.y,eMapObject.noMove);
	}
	public static void SetRock(Vector3 pos){
		instance.terrain.SendMessage("SetRock",new Vector2(pos.x,pos.y));
	}
	public static void SetRoad(Vector3 pos){
		instance.terrain.SendMessage("SetRoad",new Vector2(pos.x,pos.y));
	}
	/// <summary>
	/// No bounds check: x and y must lie inside the grid.
	/// </summary>
	public void Set(int x,int y,eMapObject t){
		map[x+y*sizeX]=(int)t;
	}
	public static int GetSoundType(Vector3 pos){
		return soundOffset[(int)Get((int)pos.x,(int)pos.y)];
	}
	public static eMapObject Get(int x,int y){
		return (eMapObject)Map.map[x+y*sizeX];
	}
	/// <summary>
	/// Off-grid positions read as noMove instead of indexing the array; only x and y are checked,
	/// not z.
	/// </summary>
	public static eMapObject Get(Vector3 p){
		if(!IsValid(p))
			return eMapObject.noMove;
		return (eMapObject)Map.map[(int)(p.x+p.y*sizeX)];
	}
	/// <summary>
	/// Unchecked index: p must be on the grid.
	/// </summary>
	public static void SetArmor(Vector3 p,int a){
		Map.mapArmor[(int)(p.x+p.y*sizeX)]=a;
	}
	/// <summary>
	/// Returns zero when Map is not awake yet or p is off the grid. Otherwise it returns the larger
	/// of placed and terrain armor; for example, 20 placed on terrain with armor 30 gives 30.
	/// </summary>
	public static int GetArmor(Vector3 p){
		if(!instance)
			return 0;
		if(p.x<0 || p.x>=sizeX || p.y<0 || p.y>=sizeY )
			return 0;
		int placedArmor=mapArmor[(int)(p.x+p.y*sizeX)];
		return Mathf.Max(placedArmor,Map.armor[(int)Get(p)]);
	}
	/// <summary>
	/// Casts straight down from height 50 for 70 units, so it finds surfaces between 50 and -20 and
	/// returns 0 on a miss. The layer mask is built on first use from the ground, wall and house
	/// layers.
	/// </summary>
	public static  float GetH(Vector3 pos){
		if(layerMask==0){
			layerMask=LayerMask.GetMask("ground");
			layerMask+=LayerMask.GetMask("wall");
			layerMask+=LayerMask.GetMask("house");
		}
		pos.y=50;
		RaycastHit hit = new RaycastHit();
		if(Physics.Raycast(pos,-Vector3.up,out hit,70,layerMask)){
			return hit.point.y;
		}
		return 0;
	}
	/// <summary>
	/// Like GetH, but sweeps a sphere of the given radius down 55 units and returns the first
	/// surface it meets within that footprint.
	/// </summary>
	public static  float GetHMax(Vector3 pos, float radius){
		if(layerMask==0){
			layerMask=LayerMask.GetMask("ground");
			layerMask+=LayerMask.GetMask("wall");
			layerMask+=LayerMask.GetMask("house");
		}
		pos.y=50;
		RaycastHit hit = new RaycastHit();
		if(Physics.SphereCast(pos,radius,-Vector3.up,out hit,55,layerMask)){
			return hit.point.y;
		}
		return 0;
	}
	public static float Spread(Vector3 pos){
		return spreadMul[(int)Get(World2Cube(pos))];
	}
	/// <summary>
	/// The integer Random.Range excludes its upper bound, so this gives 0 to a-1.
	/// </summary>
	public static  int R(int a){
		return Random.Range(0,a);
	}
	/// <summary>
	/// Cube coordinates keep x+y+z=0, so z is derived from the two axial values.
	/// </summary>
	public static Vector3 Ax2Cube(Vector2 ax){
		return new Vector3(ax.x,ax.y,-ax.x-ax.y);
	}
	public static Vector2 Cube2Ax(Vector3 cube){
		return new Vector2(cube.x,cube.y);
	}
	/// <summary>
	/// Each step in x moves 5 units along world x; each step in y moves 2.5 along x and about 4.33
	/// along z. For example, hex (1,2) maps to x=10, z≈8.66, with y set to the ground height there.
	/// </summary>
	public static Vector3 Cube2World(Vector3 hex){
		float x=cellSize*Mathf.Sqrt(3)*(hex.x+hex.y/2);
		float z=cellSize*3/2*hex.y;
		return new Vector3(x,GetH(new Vector3(x,0,z)),z);
	}
	/// <summary>
	/// Inverse of Cube2World, ignoring height: world x=10, z≈8.66 gives fractional (1,2,-3), which
	/// CubeRound snaps to a valid hex.
	/// </summary>
	public static Vector3 World2Cube(Vector3 wPos){
		float x = (wPos.x*Mathf.Sqrt(3)/3-wPos.z/3)/ cellSize;
		float y = wPos.z*2/3 / cellSize;
		return CubeRound(new Vector3(x,y,-x-y));
	}
	public static Vector3 CubeLerp(Vector3 a,Vector3 b,float t){
		return new Vector3(a.x+(b.x-a.x)*t,a.y+(b.y-a.y)*t,a.z+(b.z-a.z)*t);
	}
	/// <summary>
	/// Samples n+1 evenly spaced points from a to b, where n is their hex distance, and rounds each
	/// to a hex. Distance 0 returns only a, and distance 1 returns a and b.
	/// </summary>
	public static  Vector3[] CubeLine(Vector3 a,Vector3 b){
		int n=Distance(a,b);
		if(n<1)
			return new Vector3[]{a};
		if(n<2)
			return new Vector3[]{a,b};
		
		Vector3[] line = new Vector3[n+1];
		for(int i=0;i<=n;i++){
			line[i]=CubeRound(CubeLerp(a,b,1f*i/n));
		}
		return line;
	}
	public static bool IsVisible(Vector3 a,Vector3 b){
		return IsVisible(a,b,false);
	}
	/// <summary>
	/// Both ends are raised 2.5 units as eye height. Adjacent hexes see each other if their heights
	/// differ by at most maxHDiff, or by at most maxHDiffConnectedWall when allowWallHDiff is set
	/// and both are wall or stairs. For farther hexes, sight is blocked when any middle hex plus
	/// its type's addArrowH rises above the sight line.
	/// </summary>
	public static bool IsVisible(Vector3 a,Vector3 b,bool allowWallHDiff){
		Vector3[] path=CubeLine(a,b);
		if(path.Length<2)
			return true;
		float ha= GetHCube(a)+2.5f;
		float hb= GetHCube(b)+2.5f;
		if(path.Length==2){
			float dif =Mathf.Abs(ha-hb);
			if(dif<=maxHDiff) return true;
			if(allowWallHDiff){
				eMapObject ta = Get(a);
				eMapObject tb = Get(b);
				if((ta==eMapObject.wall||ta==eMapObject.stairs)&&(tb==eMapObject.wall||tb==eMapObject.stairs))
					if(dif<=maxHDiffConnectedWall)
						return true;
			}
			return false;
		}
		// The sight-line height at step i uses t=i/path.Length; for a path of 4 hexes, step 1 uses
		// t=0.25 and step 2 uses t=0.5.
		float l=1f/path.Length;
		for(int i=1;i<path.Length-1;i++){
			int add= addArrowH[(int)Get(path[i])];
			if(GetHCube(path[i])+add>Mathf.Lerp(ha,hb,i*1f*l))
				return false;
		}
		return true;
	}
	/// <summary>
	/// Rounds each component, then rebuilds the one with the largest rounding error from the other
	/// two so x+y+z stays zero. For example, (0.4,0.4,-0.8) rounds to (0,0,-1). The x and y errors
	/// tie at 0.4, so x is not strictly largest, and y's 0.4 beats z's 0.2. So y is rebuilt as 1,
	/// giving (0,1,-1).
	/// </summary>
	public static Vector3 CubeRound(Vector3 h){
		float x= Mathf.Round(h.x);
		float y=Mathf.Round(h.y);
		float z=Mathf.Round(h.z);
		
		float x_diff = Mathf.Abs(x - h.x);
		float y_diff = Mathf.Abs(y - h.y);
		float z_diff = Mathf.Abs(z - h.z);
		
		if (x_diff > y_diff && x_diff > z_diff)
			x = -y- z;
		else if (y_diff > z_diff)
			y = -x- z;
		else
			z = -x-y;
		return new Vector3(x,y,z);
	}
	public static Vector3 Direction(int dir){
		return cube_directions[dir];
	}
	/// <summary>
	/// Half the sum of absolute differences; (0,0,0) to (2,-1,-1) gives 4/2=2.
	/// </summary>
	public static int Distance(Vector3 a,Vector3 b){
		return (int)((Mathf.Abs(a.x-b.x)+Mathf.Abs(a.y-b.y)+Mathf.Abs(a.z-b.z))/2);
	}
	/// <summary>
	/// Keeps the hexes in range that IsEmptyPlace accepts, in HexesInRange order, and returns null
	/// rather than an empty array when none qualify.
	/// </summary>
	public static Vector3[] HexesEmpty(Vector3 pos, int range, bool allowWall){
		Vector3[] all=HexesInRange(pos,range);
		Vector3[] found=new Vector3[all.Length];
		int i=0;
		for (int j=0;j<all.Length;j++){
			if (IsEmptyPlace(all[j], allowWall)){
				found[i]=all[j];i++;
			}
		}
		if (i==0)
			return null;
		all=new Vector3[i];
		for (int j=0;j<i;j++)
			all[j]=found[j];
		return all;
	}
	/// <summary>
	/// Empty and road hexes, and wall hexes when allowWall is set, are free only if no unit stands
	/// there; every other type is rejected.
	/// </summary>
	static bool IsEmptyPlace(Vector3 pos, bool allowWall){
		switch(Get(pos)){
			case eMapObject.empty:
			case eMapObject.road:
				break;
			case eMapObject.wall:
				if(allowWall){
					break;
				}
				return false;
			default:
				return false;
		}
		return NoUnitHere(pos);
	}
	/// <summary>
	/// Counts the hexes within range as 1+6+12+...; for example, Area(2)=12+6+1=19, and any range
	/// below 1 gives 1.
	/// </summary>
	public static int Area(int range){
		return range<1?1:(range*6+Area(range-1));
	}
	/// <summary>
	/// Visits every offset in a cube of side 2*range+1 and keeps those with x+y+z=0, which is
	/// exactly Area(range) offsets, so the array fills completely. The results are not checked
	/// against the grid.
	/// </summary>
	public static Vector3[] HexesInRange(Vector3 hex,int range){
		Vector3[] hexes=new Vector3[Area(range)];
		int i=0;
		for (int x=-range;x<=range;x++){
			for (int y=-range;y<=range;y++){
				for (int z=-range;z<=range;z++){
					if (x+y+z==0){
						hexes[i]=new Vector3(x,y,-x-y)+hex;
						i++;
					}
				}
			}
		}
		
		return hexes;
	}
	/// <summary>
	/// Same walk, but keeps only offsets at distance rangeMin or more; the array is sized for the
	/// full range and then trimmed to the count kept.
	/// </summary>
	public static Vector3[] HexesInRanges(Vector3 hex, int rangeMin, int range){
		Vector3[] hexes=new Vector3[Area(range)];
		int i=0;
		for (int x=-range;x<=range;x++){
			for (int y=-range;y<=range;y++){
				for (int z=-range;z<=range;z++){
					if (x+y+z==0 && Distance(hex+new Vector3(x,y,z),hex)>=rangeMin ){
						hexes[i]=new Vector3(x,y,-x-y)+hex;
						i++;
					}
				}
			}
		}
		Vector3[] trueHex= new Vector3[i];
		for(int j=0;j<i;j++){
			trueHex[j]=hexes[j];
		}
		return trueHex;
	}

	/// <summary>
	/// Height step as used by movement: 50 if either hex is off the grid, which exceeds maxHDiff.
	/// It is zero if either hex is stairs or lift, or if both are wall. Otherwise it is the
	/// difference of the heights cached in Start.
	/// </summary>
	public static float MoveHeightDiff(Vector3 a,Vector3 b){
		if(! IsValid(a) || !IsValid(b))
			return 50;
		eMapObject ta=Get(a);
		eMapObject tb=Get(b);
		if(ta==eMapObject.stairs||tb==eMapObject.stairs)
			return 0;
		if(ta==eMapObject.lift||tb==eMapObject.lift)
			return 0;
		if(ta==eMapObject.wall && tb==eMapObject.wall)
			return 0;
		return Mathf.Abs(mapH[(int)(a.x+a.y*sizeX)]-mapH[(int)(b.x+b.y*sizeX)]);
	}
	public static float GetHCube(Vector3 a){
		if(! IsValid(a) )
			return 50;
		return mapH[(int)(a.x+a.y*sizeX)];
	}

	//SPAWN STUFF

	public static void ClearAPs(){
		// GetAP returns -1 off the grid, so an off-grid hex never matches this -100 and is never
		// listed as newly reached.
		for(int i=0;i<aps.Length;i++)
			aps[i]=-100;
	}
	public static void SetAP(Vector3 pos,int v){
		if(pos.x<0 || pos.x>=sizeX || pos.y<0 || pos.y>=sizeY )
			return;
		aps[(int)(pos.x+pos.y*sizeX)]=v;
	}
	public static int GetAP(Vector3 pos){
		if(pos.x<0 || pos.x>=sizeX || pos.y<0 || pos.y>=sizeY )
			return -1;
		return aps[(int)(pos.x+pos.y*sizeX)];
	}
	/// <summary>
	/// Breadth-first spread from the summoner, with each step costing one point. A neighbour is
	/// taken if points remain, it holds fewer points than the new value, it is an empty place
	/// (walls allowed) with no unit, and the height step is within maxHDiff. A hex is listed on
	/// first reach and may be requeued later with more points. The summoner's own hex is not
	/// listed.
	/// </summary>
	public static Vector3[] HexesSpawnable(Vector3 summonerHex,int tileDistance){
		ArrayList allList = new ArrayList();
		ClearAPs();
		Vector3 pos=summonerHex;
		SetAP(summonerHex,tileDistance);
		ArrayList open=new ArrayList();
		open.Add(pos);
		
		// open acts as a FIFO queue, and the loop ends when it is empty after the current hex has
		// been expanded.
		for(;;){
			int label=GetAP(pos);
			if(label>0){
				Vector3[] nbs=Neighbours(pos);
				for(int j=0;j<nbs.Length;j++){
					int distanceLeft=label-1;
					if(distanceLeft<0 || distanceLeft<= GetAP(nbs[j]) || ! IsEmptyPlace(nbs[j],true) || !NoUnitHere(nbs[j]) ||MoveHeightDiff(pos,nbs[j])>Map.maxHDiff)
						continue;
					if(GetAP(nbs[j])==-100)
						allList.Add(nbs[j]);
					SetAP(nbs[j],distanceLeft);
					open.Add(nbs[j]);
				}
			}
			if(open.Count<1) 
				break;
			pos=(Vector3)(open[0]);
			open.RemoveAt(0);
		}
		if(allList.Count<1)
			return null;
		Vector3[]hexes= new Vector3[allList.Count];
		for(int j=0;j<allList.Count;j++){
			hexes[j]=(Vector3)allList[j];
		}
		return hexes;
	}
//END SPAWN STUFF
	public static Vector3[] HexesToMove(Vector3 hex,eUnitType type,int actionPoints,eParty party,Unit movingUnit){
		ArrayList allList = new ArrayList();
		int count=0;
		ClearAPs();
		bool isFlying = false;
		if(movingUnit != null)
			isFlying = movingUnit.IsFlying();
		Vector3 pos=hex;
		SetAP(hex,actionPoints);
		ArrayList open=new ArrayList();
		open.Add(pos);
		int numFlying = 0;
		for(;;){
			int label=GetAP(pos);
			if(label>0){
				Vector3[] nbs=Neighbours(pos);
				for(int j=0;j<nbs.Length;j++){
					// For example, 6 points entering a cost-2 hex leave 4. Next to an armed enemy
					// the hex is still listed with 0 points, but it is not expanded, because only
					// hexes with points above 0 spread.
					int pointsLeft=label-GetMoveCost(nbs[j],type);
					if(pointsLeft>0 && UnitManager.IsEnemyArmedUnitAround(movingUnit, nbs[j], party)){
						pointsLeft=0; //stop movement in case we are walking beside an enemy unit
					}
					// Skips the neighbour when points are negative, when it already holds as many
					// points or more, when a unit occupies it, or, for walkers, when the height
					// step exceeds maxHDiff.
					if(pointsLeft<0 || pointsLeft<= GetAP(nbs[j]) || ! NoUnitHere(nbs[j]) || (MoveHeightDiff(pos,nbs[j])>Map.maxHDiff && isFlying==false))
						continue;
					if(GetAP(nbs[j])==-100){
						allList.Add(nbs[j]);
						if(isFlying && IsFlyableOnly(Get(nbs[j])))
							numFlying++;
					}
					SetAP(nbs[j],pointsLeft);
					open.Add(nbs[j]);
				}
			}
			if(open.Count<1) 
				break;
			pos=(Vector3)(open[0]);
			open.RemoveAt(0);
		}
		// numFlying counts the listed fly-over-only hexes, so subtracting it sizes the result to
		// the hexes actually copied.
		if(allList.Count-numFlying<1)
			return null;
		Vector3[]hexes= new Vector3[allList.Count-numFlying];
		if(isFlying){
			count=0;
			for(int j=0;j<allList.Count;j++){
				if(IsFlyableOnly(Get ((Vector3)allList[j])))
					continue;
				hexes[count]=(Vector3)allList[j];
				count++;
			}
		}else{
			for(int j=0;j<allList.Count;j++){
				hexes[j]=(Vector3)allList[j];
			}
		}
		return hexes;
	}
	public static Vector3[] Neighbours(Vector3 hex){
		Vector3[] nbs= new Vector3[6];
		for(int i=0;i<6;i++){
			nbs[i]=hex+Direction(i);
		}
		return nbs;
	}
	/// <summary>
	/// Returns the hexes from start (excluded) to end (included). It first labels costs outward
	/// from end, then steps from start each time to the lowest-labelled neighbour within the height
	/// limit. Returns null if either end is off the grid or start was not reached.
	/// </summary>
	public static  Vector3[] GetPath(Vector3 start,Vector3 end,eUnitType type,eParty party,Unit movingUnit){
		if(!IsValid(start) || !IsValid(end))
			return null;
		bool isFlying = false;
		if(movingUnit != null)
			isFlying = movingUnit.IsFlying();
		FillLabels(start,end,type,party,movingUnit);
		// FillLabels marks a reached start as 29000, while an unreached start keeps maxL+1, so any
		// value above 30000 means there is no route.
		if(Map.GetLabel(start)>30000)
			return null;
		// Sized by the start's label; each step moves to a strictly lower label, so the steps fit.
		// The array is then trimmed to the steps taken.
		Vector3[] path=new Vector3[GetLabel(start)];
		int i=0;
		Vector3 pos=start;
		while(pos!=end){
			Vector3[] nbs=Neighbours(pos);
			int least=GetLabel(pos);
			Vector3 here=pos;
			for(int j=0;j<nbs.Length;j++){
				// Off-grid neighbours read maxL+2 and unreached ones read maxL+1, so both are
				// skipped here.
				if (GetLabel(nbs[j])>=maxL)
					continue;
				if(MoveHeightDiff(here,nbs[j])>Map.maxHDiff && isFlying==false)
					continue;
				int l=GetLabel(nbs[j]);
				if(l<least){
					least=l;
					path[i]=nbs[j];
					pos=nbs[j];
				}
			}
			i++;
		}
		if(i<path.Length){
			Vector3[] copy=path;
			path=new Vector3[i];
			for(int j=0;j<i;j++){
				path[j]=copy[j];
			}
		}
		return path;
	}
	public static  void ClearLabels(){
		for(int i=0;i<labels.Length;i++)
			labels[i]=(uint)(maxL+1);
	}
	public static void SetLabel(Vector3 pos,int v){
		if(pos.x<0 || pos.x>=sizeX || pos.y<0 || pos.y>=sizeY )
			return;
		labels[(int)(pos.x+pos.y*sizeX)]=(uint)v;
	}
	public static  int GetLabel(Vector3 pos){
		if(pos.x<0 || pos.x>=sizeX || pos.y<0 || pos.y>=sizeY )
			return maxL+2;
		return (int)labels[(int)(pos.x+pos.y*sizeX)];
	}
	public static  bool IsValid(Vector3 pos){
		if(pos.x<0)
			return false;
		if(pos.x>=sizeX)
			return false;
		if(pos.y<0)
			return false;
		if(pos.y>=sizeY)
			return false;
		return true;
	}
	public static bool NoUnitHere(Vector3 pos){
		return UnitManager.GetUnitAt(pos)==null;
	}
	/// <summary>
	/// Dijkstra-style search outward from end: each pass expands the open hex with the least label.
	/// Each neighbour gets the current label plus that neighbour's move cost, plus 9 if an armed
	/// enemy is around it. Occupied hexes, impassable costs and, for walkers, steps over maxHDiff
	/// are not labelled. It stops once start is seen within the height limit, or when open empties.
	/// </summary>
	public static  void FillLabels(Vector3 start,Vector3 end,eUnitType type,eParty party,Unit movingUnit){
		ClearLabels();
		Vector3 pos=end;
		SetLabel(end,0);
		ArrayList open=new ArrayList();
		open.Add(pos);
		
		bool found =false;
		bool isFlying = false;
		if(movingUnit != null)
			isFlying = movingUnit.IsFlying();
		
		for(;;){
			int label=GetLabel(pos);
			
			Vector3[] nbs=Neighbours(pos);
			for(int j=0;j<nbs.Length;j++){
				int newLabel=label+GetMoveCost(nbs[j],type);
				if(UnitManager.IsEnemyArmedUnitAround(movingUnit, nbs[j], party)){
					newLabel+=9; //move cost it is veeeery expensive to walk beside enemy unit
				}
				float hDiff = MoveHeightDiff(pos,nbs[j]);
				// start is checked before the occupancy test, so a unit standing on start does not
				// hide it from the search.
				if(nbs[j]==start)
				{
					if(hDiff <= Map.maxHDiff || isFlying==true){
					SetLabel(nbs[j],29000);
					found=true;
					break;
					}
				}
				if(newLabel>=maxL)
					continue;
				// maxL+1 is the unreached value; a hex is relabelled only when the new cost is
				// lower.
				if( GetLabel(nbs[j])==maxL+1 ||  GetLabel(nbs[j])>newLabel)
					if(NoUnitHere(nbs[j])){
						if(hDiff > Map.maxHDiff && isFlying==false)
							continue;
						SetLabel(nbs[j],newLabel);
						open.Add(nbs[j]);
					}
			}
			if(found)
				return;
			if(open.Count<1) 
				return;
			
			// A linear scan finds the cheapest open hex and swaps it to the front so it is
			// expanded next. If every label is maxL or more, the first entry is taken.
			int leastIndex=0;
			int leastLabel = maxL;
			for(int j=0;j<open.Count;j++){
				int l=GetLabel((Vector3)(open[j]));
				if(l<leastLabel){
					leastLabel=l;
					leastIndex=j;
				}
			}
			if(leastIndex>0){
				pos=(Vector3)(open[0]);
				open[0]=open[leastIndex];
				open[leastIndex]=pos;
			}
			
			pos=(Vector3)(open[0]);
			open.RemoveAt(0);
		}
	}

	/// <summary>
	/// Labels each reached hex with the cost of getting there from start, ignoring units. Here the
	/// cost added is that of the hex being left, not the one entered. Processing is FIFO, and a hex
	/// is requeued whenever a cheaper label reaches it; flying skips the height limit.
	/// </summary>
	public static void FillLabelsNoUnits(Vector3 start,eUnitType type,bool flying){
		ClearLabels();
		Vector3 pos=start;
		SetLabel(start,0);
		ArrayList open=new ArrayList();
		open.Add(pos);
		for(;;){
				int label=GetLabel(pos);
				int newLabel=label+GetMoveCost(pos,type);
				// Spreading stops once the sum reaches maxL+1, so an impassable hex reached at any
				// nonzero cost becomes a dead end.
				if(newLabel<maxL+1){
					Vector3[] nbs=Neighbours(pos);
					for(int j=0;j<nbs.Length;j++){
						if( GetLabel(nbs[j])==maxL+1 ||  GetLabel(nbs[j])>newLabel){
							if(MoveHeightDiff(pos,nbs[j])<= Map.maxHDiff || flying == true){	
								SetLabel(nbs[j],newLabel);
								open.Add(nbs[j]);
							}
						}
					}
				}
			if(open.Count<1) 
				return;
			pos=(Vector3)(open[0]);
			open.RemoveAt(0);
		}
	}
	/// <summary>
	/// Types a flying unit may cross but HexesToMove leaves out of its result.
	/// </summary>
	public static bool IsFlyableOnly(eMapObject type){
		return type==eMapObject.noMove 
						|| type==eMapObject.water 
						|| type ==eMapObject.forest;
	}
}
