/*
 * Runs a small 2D puzzle: it builds its own scene from primitives, launches a ball under gravity,
 * and lets the player spend pause energy to freeze the ball and place a single rotatable mirror
 * tangent to it. While flying, SimulateBall moves the ball each frame and bounces it off the
 * placed mirror through TryCrossMirror. While editing, the same crossing test drives a trajectory
 * preview, coloured by whether the bounced path enters the goal box. State, energy, trails and the
 * mirror pose are shared fields read by Update, the helpers and OnGUI. BuildScene must run before
 * any reset, because Retry and FullReset touch the visuals and lines it creates.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace MirrorBall
{
 public sealed class MirrorBallPrototype : MonoBehaviour
 {
  [Header("Ball")]
  [SerializeField] Vector3 startPosition = new Vector3(-7f,1.25f,0f);
  [SerializeField] Vector3 launchVelocity = new Vector3(6.5f,7f,0f);
  [SerializeField] float gravity = 9.81f;
  /// <summary>
  /// Scales the speed at each bounce, so a ball hitting the mirror at speed 8 leaves it at speed
  /// 10.
  /// </summary>
  [SerializeField] float reflectionSpeedMultiplier = 1.25f;
  [SerializeField] float ballRadius = .28f;
  [Header("Pause")]
  [SerializeField] float maximumEnergy = 4f;
  [SerializeField] float pauseDrainPerSecond = 1f;
  [SerializeField] float rechargePerSecond = .55f;
  [SerializeField] float pauseActivationCost = .35f;
  [Header("Mirror")]
  [SerializeField] float placementRadius = 2.8f;
  [SerializeField] float mirrorLength = 3.2f;
  [SerializeField] float mirrorRotateSpeed = 85f;
  /// <summary>
  /// Added to the ball radius, so the mirror plane sits 0.28 + 0.06 = 0.34 from the ball centre;
  /// both snapping and the collision test use this gap.
  /// </summary>
  [SerializeField] float mirrorSurfaceOffset = .06f;

  /// <summary>
  /// editAnchor is the ball position at the moment of pausing; the candidate fields hold the
  /// unconfirmed mirror pose.
  /// </summary>
  RunState state;Vector3 ballPosition,ballVelocity,editAnchor,candidatePosition;float candidateAngle;
  /// <summary>
  /// reflectionCooldown stops a second bounce right after the first; attemptTime ends an attempt
  /// after 12 seconds.
  /// </summary>
  float energy,attemptTime,reflectionCooldown;string lastEvent="Ball launched";
  bool hasMirror;Vector3 mirrorPosition;float mirrorAngle;bool candidateValid;
  GameObject ballVisual,mirrorVisual,candidateVisual;LineRenderer currentLine,failedLine,previewBeforeLine,previewAfterLine,normalLine;
  readonly List<Vector3> currentTrail=new List<Vector3>(),failedTrail=new List<Vector3>(),previewBefore=new List<Vector3>(),previewAfter=new List<Vector3>();
  Material validMirrorMaterial,invalidMirrorMaterial;
  /// <summary>
  /// InsideBox uses half extents, so the goal spans x 6.0 to 8.2 and y 0.5 to 3.9.
  /// </summary>
  const float GoalX=7.1f;static readonly Vector3 GoalCenter=new Vector3(GoalX,2.2f,0f),GoalSize=new Vector3(2.2f,3.4f,2f);

  /// <summary>
  /// BuildScene comes first because FullReset writes to the ball, mirror and line objects it
  /// creates.
  /// </summary>
  void Awake(){BuildScene();FullReset();}

  void Update()
  {
   // Without a keyboard the whole frame is skipped, including the ball simulation.
   Keyboard keyboard=Keyboard.current;if(keyboard==null)return;
   if(keyboard.backspaceKey.wasPressedThisFrame)FullReset();
   // R is ignored while editing, so a pending placement has to be confirmed or cancelled first.
   if(keyboard.rKey.wasPressedThisFrame&&state!=RunState.EditingMirror)Retry(true);
   if(state==RunState.Won)return;
   if(state==RunState.EditingMirror){UpdateMirrorEditing(keyboard);return;}
   // Recharge only happens in the flying state, because the won and editing branches return
   // earlier.
   energy=Mathf.Min(maximumEnergy,energy+rechargePerSecond*Time.deltaTime);
   // Energy must be strictly above the cost; returning here skips this frame's simulation step.
   if(keyboard.spaceKey.wasPressedThisFrame&&energy>pauseActivationCost){BeginMirrorEditing();return;}
   // The step is capped at 0.033 s, so a long frame slows the simulation instead of taking one
   // large step.
   SimulateBall(Mathf.Min(Time.deltaTime,.033f));
  }

  void SimulateBall(float dt)
  {
   // The cooldown may go negative; only whether it is at or below zero matters.
   attemptTime+=dt;reflectionCooldown-=dt;
   // Velocity is updated first and the new velocity moves the position, which makes this a
   // semi-implicit Euler step.
   Vector3 old=ballPosition;ballVelocity+=Vector3.down*gravity*dt;Vector3 next=ballPosition+ballVelocity*dt;
   if(hasMirror&&reflectionCooldown<=0f&&TryCrossMirror(old,next,mirrorPosition,mirrorAngle,out Vector3 hit,out Vector3 normal))
   {
    // The ball is pushed 0.035 off the hit point along the flipped normal. The bounced direction
    // keeps the incoming speed times the multiplier.
    ballPosition=hit+normal*.035f;ballVelocity=Vector3.Reflect(ballVelocity,normal).normalized*(ballVelocity.magnitude*reflectionSpeedMultiplier);
    // The 0.14 s cooldown keeps the next few steps from bouncing again off the same plate.
    reflectionCooldown=.14f;currentTrail.Add(hit);lastEvent="Reflected!";
   }
   else ballPosition=next;
   ballVisual.transform.position=ballPosition;
   // A trail point is added only after moving more than 0.12 units; bounce hit points are added
   // above regardless.
   if(currentTrail.Count==0||Vector3.Distance(currentTrail[currentTrail.Count-1],ballPosition)>.12f)currentTrail.Add(ballPosition);
   SetLine(currentLine,currentTrail);
   // The goal is checked before the failure limits, and the Won state stops Update from simulating
   // any further.
   if(InsideBox(ballPosition,GoalCenter,GoalSize)){state=RunState.Won;ballVelocity=Vector3.zero;lastEvent="GOAL REACHED!";return;}
   // Failure means falling below y -3.2, leaving |x| 14, or running past 12 seconds.
   if(ballPosition.y<-3.2f||Mathf.Abs(ballPosition.x)>14f||attemptTime>12f)FailAttempt();
  }

  void BeginMirrorEditing()
  {
   // The cost is paid up front. The candidate angle starts from the existing mirror, or from 0
   // when there is none.
   energy-=pauseActivationCost;state=RunState.EditingMirror;editAnchor=ballPosition;candidateAngle=hasMirror?mirrorAngle:0f;SnapCandidateToBall();
   candidateVisual.SetActive(true);lastEvent="Time paused - editing mirror";RefreshCandidate();
  }

  void UpdateMirrorEditing(Keyboard keyboard)
  {
   // Unscaled time drives the drain; with a full 4 energy, pausing leaves 3.65, which gives about
   // 3.65 s of editing.
   energy=Mathf.Max(0f,energy-pauseDrainPerSecond*Time.unscaledDeltaTime);
   // Q, A and Left raise the angle (counterclockwise) and E, D and Right lower it, at 85 degrees
   // per second.
   if(keyboard.qKey.isPressed||keyboard.aKey.isPressed||keyboard.leftArrowKey.isPressed)candidateAngle+=mirrorRotateSpeed*Time.unscaledDeltaTime;
   if(keyboard.eKey.isPressed||keyboard.dKey.isPressed||keyboard.rightArrowKey.isPressed)candidateAngle-=mirrorRotateSpeed*Time.unscaledDeltaTime;
   // The candidate is re-snapped every frame, so at each new angle it stays tangent to the ball.
   SnapCandidateToBall();RefreshCandidate();
   // Enter commits only a valid candidate and overwrites any earlier mirror, so at most one mirror
   // exists.
   if(keyboard.enterKey.wasPressedThisFrame&&candidateValid)
   {hasMirror=true;mirrorPosition=candidatePosition;mirrorAngle=candidateAngle;ApplyMirrorTransform(mirrorVisual,mirrorPosition,mirrorAngle);mirrorVisual.SetActive(true);EndMirrorEditing("Mirror placed");return;}
   // Cancelling does not refund the activation cost.
   if(keyboard.escapeKey.wasPressedThisFrame||keyboard.spaceKey.wasPressedThisFrame){EndMirrorEditing("Placement cancelled");return;}
   if(energy<=0f)EndMirrorEditing("Energy empty - auto resumed");
  }

  void RefreshCandidate()
  {
   candidateValid=IsCandidateValid();ApplyMirrorTransform(candidateVisual,candidatePosition,candidateAngle);
   candidateVisual.GetComponent<Renderer>().sharedMaterial=candidateValid?validMirrorMaterial:invalidMirrorMaterial;BuildPreview();
  }

  bool IsCandidateValid()
  {
   if(Vector3.Distance(candidatePosition,editAnchor)>placementRadius)return false;
   // The goal box is enlarged by 0.4 per axis, which adds a 0.2 margin on each side.
   if(InsideBox(candidatePosition,GoalCenter,GoalSize+Vector3.one*.4f))return false;
   if(candidatePosition.y<-1.4f||candidatePosition.x<-9.2f||candidatePosition.x>9.2f)return false;
   // These two boxes match the start and goal platforms built in BuildScene.
   return !InsideBox(candidatePosition,new Vector3(-6.5f,-.25f),new Vector3(5f,1.4f,3f))&&!InsideBox(candidatePosition,new Vector3(7f,-.25f),new Vector3(5f,1.4f,3f));
  }

  void SnapCandidateToBall()
  {
   Vector3 normal=MirrorNormal(candidateAngle);
   // The mirror sits behind the ball along its normal, so the normal points toward the ball; at
   // angle 0 the mirror lies 0.34 below the ball centre.
   candidatePosition=ballPosition-normal*(ballRadius+mirrorSurfaceOffset);
  }

  /// <summary>
  /// Clearing the point counts hides the preview and normal lines without destroying them.
  /// </summary>
  void EndMirrorEditing(string message){state=RunState.Flying;candidateVisual.SetActive(false);previewBeforeLine.positionCount=previewAfterLine.positionCount=normalLine.positionCount=0;lastEvent=message;}

  void BuildPreview()
  {
   previewBefore.Clear();previewAfter.Clear();
   // The preview uses a fixed 0.035 s step for at most 220 steps (7.7 s). Samples before the first
   // hit go to previewBefore, and later samples go to previewAfter.
   Vector3 position=ballPosition;Vector3 velocity=ballVelocity;previewBefore.Add(position);bool reflected=false;
   for(int step=0;step<220;step++)
   {
    velocity+=Vector3.down*gravity*.035f;Vector3 next=position+velocity*.035f;
    // Only the first crossing bounces; after that the mirror is no longer tested.
    if(!reflected&&TryCrossMirror(position,next,candidatePosition,candidateAngle,out Vector3 hit,out Vector3 normal))
    {previewBefore.Add(hit);position=hit+normal*.02f;velocity=Vector3.Reflect(velocity,normal)*reflectionSpeedMultiplier;reflected=true;previewAfter.Add(hit);}
    else position=next;
    (reflected?previewAfter:previewBefore).Add(position);
    // The preview stops at the goal, below the floor limit or past the side limits.
    if(InsideBox(position,GoalCenter,GoalSize)||position.y<-3.2f||Mathf.Abs(position.x)>14f)break;
   }
   SetLine(previewBeforeLine,previewBefore);SetLine(previewAfterLine,previewAfter);
   // A 1.2-unit line from the candidate centre shows the normal.
   Vector3 normalVector=MirrorNormal(candidateAngle);normalLine.positionCount=2;normalLine.SetPosition(0,candidatePosition);normalLine.SetPosition(1,candidatePosition+normalVector*1.2f);
   // The bounced segment turns green only when one of its samples lies inside the goal.
   previewAfterLine.startColor=previewAfterLine.endColor=PreviewHitsGoal()?new Color(.2f,1f,.35f,.95f):new Color(1f,.65f,.1f,.9f);
  }

  /// <summary>
  /// Only samples after the bounce count, so a path that reaches the goal without the mirror stays
  /// orange.
  /// </summary>
  bool PreviewHitsGoal(){foreach(Vector3 p in previewAfter)if(InsideBox(p,GoalCenter,GoalSize))return true;return false;}

  /// <summary>
  /// Treats the mirror as an infinite line through its centre pushed out by ball radius plus
  /// offset, finds where the segment crosses it, then clips the hit to the plate's length.
  /// </summary>
  bool TryCrossMirror(Vector3 from,Vector3 to,Vector3 center,float angle,out Vector3 hit,out Vector3 normal)
  {
   normal=MirrorNormal(angle);float before=Vector3.Dot(from-center,normal),after=Vector3.Dot(to-center,normal);hit=default;
   // Either side of the thin plate can strike it. The normal is flipped
   // toward the incoming ball, matching a double-sided mirror.
   float side=Mathf.Abs(before)>.0001f?Mathf.Sign(before):-Mathf.Sign(after-before);
   float planeOffset=ballRadius+mirrorSurfaceOffset;
   // These are distances from the pushed-out plane on the ball's side; a positive value means the
   // ball is still outside it.
   float beforeDistance=side*before-planeOffset;
   float afterDistance=side*after-planeOffset;
   // Rejects moves that go away from or along the plane, starts already more than 0.001 past it,
   // or ends not yet reaching it; with side 1, before 0.5 and after 0.2, the distances are 0.16
   // and -0.14, so the test passes.
   if(side*(after-before)>=0f||beforeDistance<-.001f||afterDistance>0f)return false;
   float denominator=beforeDistance-afterDistance;
   // In that example t = 0.16 / 0.30 ≈ 0.53; a near-zero denominator places the hit at the start
   // point.
   float t=denominator>.00001f?beforeDistance/denominator:0f;
   hit=Vector3.Lerp(from,to,t);
   // The tangent runs along the plate's length.
   Vector3 tangent=new Vector3(normal.y,-normal.x,0f);
   // A hit counts within half the length plus the ball radius, here 1.6 + 0.28 = 1.88 from the
   // centre.
   if(Mathf.Abs(Vector3.Dot(hit-center,tangent))>mirrorLength*.5f+ballRadius)return false;
   normal=normal*side;return true;
  }

  /// <summary>
  /// Angle 0 gives (0,1,0) and 90 gives (-1,0,0), which is perpendicular to the long x axis of a
  /// cube rotated about z by the same angle.
  /// </summary>
  static Vector3 MirrorNormal(float angle){float r=angle*Mathf.Deg2Rad;return new Vector3(-Mathf.Sin(r),Mathf.Cos(r),0f).normalized;}

  /// <summary>
  /// The failed trail stays visible until the next failure or a full reset; Retry(false) leaves the
  /// failure message in place.
  /// </summary>
  void FailAttempt(){failedTrail.Clear();failedTrail.AddRange(currentTrail);SetLine(failedLine,failedTrail);lastEvent="Attempt failed - mirror kept";Retry(false);}
  /// <summary>
  /// Restores the ball, energy, timers and trail but keeps the mirror.
  /// </summary>
  void Retry(bool manual){state=RunState.Flying;ballPosition=startPosition;ballVelocity=launchVelocity;energy=maximumEnergy;attemptTime=0f;reflectionCooldown=0f;currentTrail.Clear();currentTrail.Add(ballPosition);ballVisual.transform.position=ballPosition;candidateVisual.SetActive(false);previewBeforeLine.positionCount=previewAfterLine.positionCount=normalLine.positionCount=0;if(manual)lastEvent="Attempt restarted - mirror kept";}
  /// <summary>
  /// The message is set after Retry, so it replaces whatever Retry left.
  /// </summary>
  void FullReset(){hasMirror=false;mirrorVisual.SetActive(false);failedTrail.Clear();failedLine.positionCount=0;Retry(false);lastEvent="Full reset";}

  void BuildScene()
  {
   // A camera is created and tagged when the scene has none.
   Camera camera=Camera.main;if(camera==null){camera=new GameObject("Main Camera").AddComponent<Camera>();camera.tag="MainCamera";}
   camera.transform.SetPositionAndRotation(new Vector3(0f,3f,-18f),Quaternion.identity);camera.orthographic=true;camera.orthographicSize=7.3f;camera.backgroundColor=new Color(.035f,.055f,.09f);
   // All existing lights are disabled; unlit materials plus white ambient light keep colours flat.
   foreach(Light existingLight in Object.FindObjectsByType<Light>(FindObjectsSortMode.None))existingLight.enabled=false;
   RenderSettings.ambientLight=Color.white;
   Material blockMaterial=MakeMaterial(new Color(.12f,.22f,.3f));
   Material goalMaterial=MakeMaterial(new Color(.15f,.85f,.4f,.35f),true);
   Material failMaterial=MakeMaterial(new Color(.9f,.12f,.12f,.3f),true);
   validMirrorMaterial=MakeMaterial(new Color(.2f,.85f,1f,.85f),true);invalidMirrorMaterial=MakeMaterial(new Color(1f,.2f,.2f,.85f),true);
   CreateCube("Start Platform",new Vector3(-6.5f,-.25f),new Vector3(5f,1.4f,3f),blockMaterial);
   CreateCube("Goal Platform",new Vector3(7f,-.25f),new Vector3(5f,1.4f,3f),blockMaterial);
   CreateCube("Goal",GoalCenter,GoalSize,goalMaterial);CreateCube("Failure Zone",new Vector3(0f,-3.6f),new Vector3(28f,.4f,3f),failMaterial);
   // The collider is removed because all motion and hits are computed in code.
   ballVisual=GameObject.CreatePrimitive(PrimitiveType.Sphere);ballVisual.name="Ball";ballVisual.transform.localScale=Vector3.one*ballRadius*2f;ballVisual.GetComponent<Renderer>().sharedMaterial=MakeMaterial(new Color(1f,.72f,.12f));Destroy(ballVisual.GetComponent<Collider>());
   mirrorVisual=CreateCube("Active Mirror",Vector3.zero,new Vector3(mirrorLength,.12f,.6f),validMirrorMaterial);candidateVisual=CreateCube("Mirror Preview",Vector3.zero,new Vector3(mirrorLength,.12f,.6f),validMirrorMaterial);
   Destroy(mirrorVisual.GetComponent<Collider>());Destroy(candidateVisual.GetComponent<Collider>());
   currentLine=CreateLine("Current Trajectory",new Color(1f,.75f,.15f,.8f),.055f);failedLine=CreateLine("Previous Failed Trajectory",new Color(.6f,.7f,.9f,.25f),.05f);
   previewBeforeLine=CreateLine("Incoming Preview",new Color(.25f,.8f,1f,.8f),.045f);previewAfterLine=CreateLine("Reflected Preview",new Color(1f,.65f,.1f,.9f),.065f);normalLine=CreateLine("Mirror Normal",new Color(.9f,.25f,1f,.95f),.06f);
  }

  static GameObject CreateCube(string name,Vector3 position,Vector3 scale,Material material){GameObject cube=GameObject.CreatePrimitive(PrimitiveType.Cube);cube.name=name;cube.transform.position=position;cube.transform.localScale=scale;cube.GetComponent<Renderer>().sharedMaterial=material;return cube;}
  /// <summary>
  /// Falls back to the built-in Unlit/Color shader when the URP unlit shader is not found. The
  /// transparent option sets the URP surface and blend properties and render queue 3000.
  /// </summary>
  static Material MakeMaterial(Color color,bool transparent=false){Material material=new Material(Shader.Find("Universal Render Pipeline/Unlit")??Shader.Find("Unlit/Color")){color=color};if(transparent){material.SetFloat("_Surface",1f);material.SetFloat("_Blend",0f);material.SetFloat("_SrcBlend",(float)UnityEngine.Rendering.BlendMode.SrcAlpha);material.SetFloat("_DstBlend",(float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);material.SetFloat("_ZWrite",0f);material.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");material.renderQueue=3000;}return material;}
  static LineRenderer CreateLine(string name,Color color,float width){LineRenderer line=new GameObject(name).AddComponent<LineRenderer>();line.sharedMaterial=MakeMaterial(color,true);line.startColor=line.endColor=color;line.startWidth=line.endWidth=width;line.numCapVertices=4;line.useWorldSpace=true;return line;}
  /// <summary>
  /// An empty list sets zero points, which hides the line.
  /// </summary>
  static void SetLine(LineRenderer line,List<Vector3> points){line.positionCount=points.Count;if(points.Count>0)line.SetPositions(points.ToArray());}
  static void ApplyMirrorTransform(GameObject mirror,Vector3 position,float angle){mirror.transform.SetPositionAndRotation(position,Quaternion.Euler(0f,0f,angle));}
  static bool InsideBox(Vector3 point,Vector3 center,Vector3 size){Vector3 local=point-center;return Mathf.Abs(local.x)<=size.x*.5f&&Mathf.Abs(local.y)<=size.y*.5f&&Mathf.Abs(local.z)<=size.z*.5f;}

  void OnGUI()
  {
   GUI.skin.label.fontSize=18;GUI.skin.box.fontSize=18;GUI.color=Color.white;
   GUI.Box(new Rect(18,18,390,218),"");GUI.Label(new Rect(34,28,350,26),$"STATE: {state}");GUI.Label(new Rect(34,56,350,26),lastEvent);
   GUI.Label(new Rect(34,88,350,24),$"Pause energy  {energy:0.0} / {maximumEnergy:0.0}");
   // The bar width is 340 × energy / maximum, and it turns red at or below a quarter of the
   // maximum.
   GUI.color=new Color(.12f,.16f,.22f);GUI.DrawTexture(new Rect(34,117,340,20),Texture2D.whiteTexture);GUI.color=energy>maximumEnergy*.25f?new Color(.2f,.8f,1f):new Color(1f,.3f,.2f);GUI.DrawTexture(new Rect(34,117,340*energy/maximumEnergy,20),Texture2D.whiteTexture);GUI.color=Color.white;
   GUI.Label(new Rect(34,145,350,26),"Mirror: "+(hasMirror?"PLACED":"NONE"));
   if(state==RunState.EditingMirror){GUI.color=candidateValid?new Color(.3f,1f,.4f):new Color(1f,.3f,.25f);GUI.Label(new Rect(34,174,350,26),candidateValid?"Placement VALID":"Placement INVALID");}
   GUI.color=Color.white;
   GUI.Box(new Rect(Screen.width-438,18,420,192),"CONTROLS\n\nSPACE  Pause / cancel placement\nQ / E, A / D or Left / Right  Rotate\nMirror stays tangent to the ball\nENTER  Confirm mirror\nR  Retry (keeps mirror)\nBACKSPACE  Full reset");
   // The larger font only lasts until the next OnGUI call, which sets it back to 18 at the top.
   if(state==RunState.Won){GUI.skin.label.fontSize=42;GUI.color=new Color(.3f,1f,.45f);GUI.Label(new Rect(Screen.width*.5f-190,45,420,60),"GOAL REACHED!");}
  }
 }
}
