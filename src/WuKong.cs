/*
 * Moves a character transform between numbered stations on a model and then plays a routine for
 * the station it reached. A move coroutine builds a chain of waypoint transforms from the air,
 * mine, gas and mine-to-gas arrays. It smooths the chain into a Catmull-Rom spline and tweens
 * along it. When the tween ends, a per-station routine parents the character to its target and
 * starts a looping tween or coroutine. The current tween (tp), the running move or station
 * coroutine (WuKongStatus) and the nuclear loop (Anim_IE) are shared, and the entry points stop
 * them before starting new ones. oldst holds the last station reached and chooses the next move's
 * path branch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BelteMex.Tween;
using UnityEngine;

public class WuKong : MonoBehaviour {
	/// <summary>
	/// Current tween. The reset steps halt the tween started last before another one is made, so
	/// two tweens do not write WuKon's transform at once.
	/// </summary>
	private TweenParameter tp;

	public Model Model;

	public Animator WukongAnim;

	public Transform ModelObj, WuKon,StartState;
	/// <summary>
	/// The move routines rewrite the localPosition of the AirPath entries on every move that does
	/// not take the direct 4–7 route. These positions are therefore shared state that changes from
	/// one move to the next.
	/// </summary>
	public Transform[] AirPath, // 空中航道路徑
		WukonTraget, // 悟空目標
		MinePath, // Mine路徑
		NuclearPath, // 核電路徑
		GasPath, // 天然氣路徑
		HeatPath, // 熱源路徑、
		path, path_1, path_2,
		MineGasPath;
	public ParticleSystem Transfiguration;
	public ParticleSystem SunFlow;
	public ParticleSystem[] SolarPart;

	/// <summary>
	/// NewMoveingOP makes WukonMove use the two-leg mover WKM_IE instead of WuKongMoveIE.
	/// </summary>
	public bool WKIsMove,NewMoveingOP; // 悟空是否正在移動
	/// <summary>
	/// 99 matches none of the station checks for 4 or 7, so the first move takes the plain
	/// air-route branch.
	/// </summary>
	public int oldst = 99, NowSt = 99;

	private Vector3 WuKonStartSc;

	private void Awake() {
		// Captured before any tween changes the scale. Every reset and move restores WuKon to this
		// value or a multiple of it.
		WuKonStartSc = WuKon.localScale;
	}

	private void Start() {
		
	}

	/// <summary>
	/// Returns WuKon to a hover 5 units above ModelObj. It stops the move coroutine, the nuclear
	/// loop and the current tween, clears the particles, hides the exclamation and turns night back
	/// to morning. The coroutine and tween must be stopped before the transform is reset, or their
	/// next update would overwrite it.
	/// </summary>
	public void HideWuKongState() {
		if (WuKongStatus != null) {
			StopCoroutine(WuKongStatus);
			WuKongStatus = null;
		}
		WKIsMove = false;

		Transfiguration.Stop();
		Transfiguration.Clear();
		WukongAnim.SetTrigger("fly");

		// Every reset and move sets this size; Solar raises it to 21.
		SunFlow.startSize = 7;
		foreach (var P in SolarPart) {
			P.Stop();
			P.Clear();
		}

		if (Model.Exclamation.gameObject.activeSelf) {
			Model.Exclamation.gameObject.SetActive(false);
		}

		if (Model.IsNight) {
			Model.IsNight = false;
			Model.Tidal_ToMorning();
		}

		// Halts iTween animations on WuKon as well as tweens from the local tween library.
		iTween.Stop(WuKon.gameObject);
		if (Anim_IE != null) {
			StopCoroutine(Anim_IE);
			Anim_IE = null;
		}
		if (tp != null) {
			tp.StopTween();
			tp = null;
		}

		WuKon.parent = ModelObj.transform;

		WuKon.localScale = WuKonStartSc;
		WuKon.localPosition = new Vector3(0, 5, 0);
		WuKon.localEulerAngles = Vector3.zero;
	}

	
	/// <summary>
	/// Performs the same reset as HideWuKongState, but parks WuKon at twice its start scale, offset
	/// 8 units from StartState. It then spins StartState in an endless loop so that WuKon circles
	/// it.
	/// </summary>
	public void WKStartState() {
		if (WuKongStatus != null) {
			StopCoroutine(WuKongStatus);
			WuKongStatus = null;
		}
		WKIsMove = false;

		Transfiguration.Stop();
		Transfiguration.Clear();
		SunFlow.startSize = 7;
		foreach (var P in SolarPart) {
			P.Stop();
			P.Clear();
		}
		WukongAnim.SetTrigger("fly");

		if (Model.Exclamation.gameObject.activeSelf) {
			Model.Exclamation.gameObject.SetActive(false);
		}

		if (Model.IsNight) {
			Model.IsNight = false;
			Model.Tidal_ToMorning();
		}

		iTween.Stop(WuKon.gameObject);
		if (Anim_IE != null) {
			StopCoroutine(Anim_IE);
			Anim_IE = null;
		}
		if (tp != null) {
			tp.StopTween();
			tp = null;
		}

		WuKon.parent = StartState.transform;

		WuKon.localScale = WuKonStartSc*2;
		WuKon.localPosition = new Vector3(8,0, 0);
		WuKon.localEulerAngles = new Vector3(0, 15, 0);
		tp = this.StartTween(10,
			(o, t, s) => {
				// The angle runs from 360 down to 0 each cycle, and LoopType.Loop restarts it.
				float A = Mathf.Lerp(360, 0, t);
				StartState.localEulerAngles = new Vector3(0, A, 0);
			}, TweenFunctionType.linear, null, 0, LoopType.Loop);
	} 

	/// <summary>
	/// Both branches stop the old coroutine and store the new one in WuKongStatus, so a second call
	/// mid-flight cancels the first move. The tween started by the old move is stopped at the start
	/// of the new coroutine.
	/// </summary>
	public void WukonMove(int st) {
		if (NewMoveingOP) {
			if (WuKongStatus != null) {
				StopCoroutine(WuKongStatus);
				WuKongStatus = null;
			}
			WuKongStatus = WKM_IE(st);
			StartCoroutine(WuKongStatus);
		} else {
			if (WuKongStatus != null) {
				StopCoroutine(WuKongStatus);
				WuKongStatus = null;
			}
			WuKongStatus = WuKongMoveIE(st);
			StartCoroutine(WuKongStatus);
		}
	}

	/// <summary>
	/// Single-tween mover: one spline runs from WuKon's current position through the route to
	/// station st in a tween of length 3.
	/// </summary>
	private IEnumerator WuKongMoveIE(int st) {
		WKIsMove = true;

		Transfiguration.Stop();
		Transfiguration.Clear();
		Transfiguration.Play();
		SunFlow.startSize = 7;
		foreach (var P in SolarPart) {
			P.Stop();
			P.Clear();
		}
		
		WukongAnim.SetTrigger("fly");

		if (Model.Exclamation.gameObject.activeSelf) {
			Model.Exclamation.gameObject.SetActive(false);
		}

		if (Model.IsNight) {
			Model.IsNight = false;
			Model.Tidal_ToMorning();
		}

		iTween.Stop(WuKon.gameObject);
		if (Anim_IE != null) {
			StopCoroutine(Anim_IE);
			Anim_IE = null;
		}
		if (tp != null) {
			tp.StopTween();
			tp = null;
		}

		WuKon.parent = ModelObj.transform;

		WuKon.localScale = WuKonStartSc;
		// Pauses after the reset and the transfiguration effect, before any path is built.
		// Stopping WuKongStatus during this wait cancels the move and leaves oldst unchanged.
		yield return new WaitForSeconds(0.8f);
		// SECont counts the two nodes added around the route: WuKon itself and the final node.
		int SECont = 2;
		int AirCont = AirPath.Length;
		int MineCont = MinePath.Length;
		int GasCont = GasPath.Length;
		int MineGas = MineGasPath.Length;

		float height = 0;
		bool LPath = false;
		path = null;
		
		// Direct route between stations 4 and 7: WuKon, then the MineGasPath points (forward
		// toward 7, reversed toward 4), then the last MinePath or GasPath point. LPath marks this
		// route so the air points are not repositioned below.
		if ((st == 7 && oldst == 4) || (st == 4 && oldst == 7)) {
			path = new Transform[SECont + MineGas];
			path[0] = WuKon;
			
			
			LPath = true;
			if (st == 7) {
				for (int i = 0; i < MineGas; i++) {
					path[i + 1] = MineGasPath[i];
				}

				path[path.Length - 1] = MinePath[MineCont - 1];
			} else if (st == 4) {
				for (int i = 0; i < MineGas; i++) {
					path[i + 1] = MineGasPath[MineGas - i - 1];
				}

				path[path.Length - 1] = GasPath[GasCont - 1];
			}
		} else if (st == 7 || oldst == 7) {
			// Layout when heading to 7 is [WuKon, AirPath..., WukonTraget[7], MinePath...], so the
			// target sits between the air points and the mine points. Example: with 3 air and 3
			// mine points the length is 8, the target is at index 4 and the mine points are at
			// 5..7.
			path = new Transform[SECont + AirCont + MineCont];
			path[0] = WuKon;

			if (st == 7) {
				for (int i = 0; i < MineCont; i++) {
					path[SECont + AirCont + i] = MinePath[i];
				}

				for (int i = 1; i < AirCont + 1; i++) {
					path[i] = AirPath[i - 1];
				}
				path[AirCont + 1] = WukonTraget[st];
				// height is the midpoint y between WuKon and the last mine point; the sideways
				// offset below divides by it.
				height = Mathf.Lerp(path[0].localPosition.y, path[path.Length - 1].localPosition.y, 0.5f);
			} else if (oldst == 7) {
				// Leaving 7, the mine points are reversed into indices 1..MineCont. path[MineCont]
				// is therefore MinePath[0], the point the air segment is laid out from below.
				for (int i = MineCont - 1; i >= 0; i--) {
					path[MineCont - i] = MinePath[i];
				}

				for (int i = 1; i < AirCont + 1; i++) {
					path[MineCont + i] = AirPath[i - 1];
				}
				path[path.Length - 1] = WukonTraget[st];
				height = Mathf.Lerp(path[MineCont].localPosition.y, path[path.Length - 1].localPosition.y, 0.5f);
			}
		}else if (st == 4 || oldst == 4) {
			// Uses the same layouts as the mine branch, with GasPath in place of MinePath.
			path = new Transform[SECont + AirCont + GasCont];
			path[0] = WuKon;
			if (st == 4) {
				for (int i = 0; i < GasCont; i++) {
					path[SECont + AirCont + i] = GasPath[i];
				}

				for (int i = 1; i < AirCont + 1; i++) {
					path[i] = AirPath[i - 1];
				}
				path[AirCont + 1] = WukonTraget[st];
				height = Mathf.Lerp(path[0].localPosition.y, path[path.Length-1].localPosition.y, 0.5f);
			} else if (oldst == 4) {
				for (int i = GasCont - 1; i >= 0; i--) {
					path[GasCont - i] = GasPath[i];
				}

				for (int i = 1; i < AirCont + 1; i++) {
					path[GasCont + i] = AirPath[i - 1];
				}
				path[path.Length - 1] = WukonTraget[st];
				height = Mathf.Lerp(path[GasCont].localPosition.y, path[path.Length-1].localPosition.y, 0.5f);
			}
		} else {
			// Plain route: [WuKon, AirPath..., WukonTraget[st]].
			path = new Transform[AirCont + SECont];
			path[0] = WuKon;
			for (int i = 1; i < SECont + AirCont - 1; i++) {
				path[i] = AirPath[i - 1];
			}
			path[SECont + AirCont - 1] = WukonTraget[st];
			// Reads AirPath[0]'s position as left by the previous move, because the loop below
			// moves it only after this line.
			height = Mathf.Lerp(path[1].localPosition.y, path[path.Length-1].localPosition.y, 0.5f);
		}

		// Places the air points evenly on the straight line from the route's start to its final
		// node, at fraction i/(AirCont+1). The start is WuKon, or the first mine or gas point when
		// leaving 7 or 4. Each point is then lifted to y = 5 and shifted in x: left for odd i,
		// right for even i. Example: 3 air points get fractions 0.25, 0.5 and 0.75.
		if (!LPath) {
			if (oldst == 7 && st != 7) {
				float val = 0;
				for (int i = 1; i < AirCont + 1; i++) {
					val = (float) i / (AirCont + 1);
					path[MineCont + i].localPosition =
						Vector3.Lerp(path[MineCont].localPosition, path[path.Length - 1].localPosition, val);
					Vector3 NowPos = path[MineCont + i].localPosition;
					// Range uses the interpolated y before it is replaced by 5. With y = 2 and
					// height = 4 it is 0.5 − 0.5 = 0; with y = 0 it is 0.5.
					float Range = 0.5f - NowPos.y / height;
					if (i % 2 == 1) {
						NowPos = new Vector3(NowPos.x - Range, 5, NowPos.z);
					} else {
						NowPos = new Vector3(NowPos.x + Range, 5, NowPos.z);
					}

					path[MineCont + i].localPosition = NowPos;
				}
			} else if (oldst == 4 && st != 4) {
				float val = 0;
				for (int i = 1; i < AirCont + 1; i++) {
					val = (float) i / (AirCont + 1);
					path[GasCont + i].localPosition =
						Vector3.Lerp(path[GasCont].localPosition, path[path.Length - 1].localPosition, val);
					Vector3 NowPos = path[GasCont + i].localPosition;
					float Range = 0.5f - NowPos.y / height;
					if (i % 2 == 1) {
						NowPos = new Vector3(NowPos.x - Range, 5, NowPos.z);
					} else {
						NowPos = new Vector3(NowPos.x + Range, 5, NowPos.z);
					}

					path[GasCont + i].localPosition = NowPos;
				}
			} else {
				float val = 0;
				for (int i = 1; i < AirCont + 1; i++) {
					val = (float) i / (AirCont + 1);
					path[i].localPosition =
						Vector3.Lerp(path[0].localPosition, path[AirCont + 1].localPosition, val);
					Vector3 NowPos = path[i].localPosition;
					float Range = 0.5f - NowPos.y / height;
					if (i % 2 == 1) {
						NowPos = new Vector3(NowPos.x - Range, 5, NowPos.z);
					} else {
						NowPos = new Vector3(NowPos.x + Range, 5, NowPos.z);
					}

					path[i].localPosition = NowPos;
				}
			}
		}


		// NowSt records the destination now, while oldst changes only in the final action. An
		// interrupted move therefore leaves oldst at the previous station.
		NowSt = st;
		
		
		// The positions are copied here, so the spline does not follow the transforms if they move
		// during the tween.
		Vector3[] Pathtemp = new Vector3[path.Length];
		for (int i = 0; i < path.Length; i++) {
			Pathtemp[i] = path[i].localPosition;
		}
		
		Vector3[] PathPos = PathControlPointGenerator(Pathtemp);

		// WuKon's local position follows the spline, while its scale swells to three times the
		// start size at mid-flight and shrinks back. LookAt is skipped while the local y is 2 or
		// less.
		tp = this.CreateTween(3, (o, t, s) => {
			if (WuKon.localPosition.y > 2) {
				WuKon.LookAt(path[path.Length - 1], ModelObj.up);
			}

			WuKon.localPosition = Interp(PathPos, t);

			// PingPong(t*2, 1) rises from 0 to 1 over the first half and falls back over the
			// second. At t = 0.25, easeOutQuad(0, 1, 0.5) = 0.75, so the scale is 1 + 2 × 0.75 =
			// 2.5 times the start.
			float TS = easeOutQuad(0, 1, Mathf.PingPong(t * 2, 1));
			WuKon.localScale = Vector3.Lerp(WuKonStartSc, WuKonStartSc * 3, TS);
		});

		// Runs when the tween ends. It clears the moving flag, copies the destination into oldst
		// and starts the station routine through WuKongAnim, which replaces WuKongStatus.
		tp.FinalAction = x => {
			WKIsMove = false;
			oldst = NowSt;

			Transfiguration.Stop();
			Transfiguration.Clear();
			Transfiguration.Play();
			WuKongAnim(oldst);
		};
		tp.StartTween();
	}

	/// <summary>
	/// Two-leg mover. path_1 flies through the air points, and first back out along the mine or gas
	/// points when leaving 7 or 4. path_2 then runs from wherever WuKon ended up, either to the
	/// target or along the mine or gas points. Between 4 and 7 only path_1 is used.
	/// </summary>
	private IEnumerator WKM_IE(int st) {
		WKIsMove = true;

		Transfiguration.Stop();
		Transfiguration.Clear();
		Transfiguration.Play();
		SunFlow.startSize = 7;
		foreach (var P in SolarPart) {
			P.Stop();
			P.Clear();
		}
		
		WukongAnim.SetTrigger("fly");

		if (Model.Exclamation.gameObject.activeSelf) {
			Model.Exclamation.gameObject.SetActive(false);
		}

		if (Model.IsNight) {
			Model.IsNight = false;
			Model.Tidal_ToMorning();
		}

		iTween.Stop(WuKon.gameObject);
		if (Anim_IE != null) {
			StopCoroutine(Anim_IE);
			Anim_IE = null;
		}
		if (tp != null) {
			tp.StopTween();
			tp = null;
		}

		WuKon.parent = ModelObj.transform;

		WuKon.localScale = WuKonStartSc;
		yield return new WaitForSeconds(0.8f);
		int SECont = 2;
		int AirCont = AirPath.Length;
		int MineCont = MinePath.Length;
		int GasCont = GasPath.Length;
		int MineGas = MineGasPath.Length;

		float height = 0;
		bool LPath = false;
		
		path_1 = null;
		path_2 = null;

		if ((st == 7 && oldst == 4) || (st == 4 && oldst == 7)) {
			path_1 = new Transform[SECont + MineGas];
			path_1[0] = WuKon;
			
			LPath = true;
			if (st == 7) {
				for (int i = 0; i < MineGas; i++) {
					path_1[i + 1] = MineGasPath[i];
				}
				path_1[path_1.Length - 1] = MinePath[MineCont - 1];
			} else if (st == 4) {
				for (int i = 0; i < MineGas; i++) {
					path_1[i + 1] = MineGasPath[MineGas - i - 1];
				}
				path_1[path_1.Length - 1] = GasPath[GasCont - 1];
			}
		} else if (st == 7 || oldst == 7) {
			

			// Arriving at 7, leg one is WuKon followed by the air points, and leg two is WuKon
			// followed by the mine points in order. WukonTraget[7] is in neither leg.
			if (st == 7) {
				path_1 = new Transform[AirCont + 1];
				path_1[0] = WuKon;
				for (int i = 0; i < AirCont; i++) {
					path_1[i+1] = AirPath[i];
				}
				
				path_2 = new Transform[MineCont+1];
				path_2[0] = WuKon;
				for (int i = 0; i < MineCont; i++) {
					path_2[i+1] = MinePath[i];
				}
			} else if (oldst == 7) {
				// Leaving 7, leg one holds the mine points reversed and then the air points. Leg
				// two goes straight to the target.
				path_1 = new Transform[AirCont + MineCont+1];
				path_1[0] = WuKon;
				for (int i = 0; i < MineCont; i++) {
					path_1[i + 1] = MinePath[(MineCont-1)-i];
				}

				for (int i = 0; i < AirCont; i++) {
					path_1[MineCont + 1+i] = AirPath[i];
				}

				path_2 = new Transform[2];
				path_2[0] = WuKon;
				path_2[1] = WukonTraget[st];
				
			}
				
		}else if (st == 4 || oldst == 4) {
			if (st == 4) {
				path_1 = new Transform[AirCont +1];
				path_1[0] = WuKon;
				for (int i = 0; i < AirCont; i++) {
					path_1[i + 1] = AirPath[i];
				}

				path_2 = new Transform[GasCont+1];
				path_2[0] = WuKon;
				for (int i = 0; i < GasCont; i++) {
					path_2[i + 1] = GasPath[i];
				}
				
			} else if (oldst == 4) {
				path_1 = new Transform[AirCont + GasCont+1];
				path_1[0] = WuKon;
				for (int i = 0; i < GasCont; i++) {
					path_1[i + 1] = GasPath[(GasCont - 1) - i];
				}

				for (int i = 0; i < AirCont; i++) {
					path_1[GasCont + 1 + i] = AirPath[i];
				}
				path_2 = new Transform[2];
				path_2[0] = WuKon;
				path_2[1] = WukonTraget[st];
			}
		} else {
			path_1 = new Transform[AirCont +1];
			path_1[0] = WuKon;
			for (int i = 0; i < AirCont; i++) {
				path_1[i + 1] = AirPath[i];
			}
				
			// Leg two has two nodes, so its spline runs from WuKon's end position to the target.
			path_2 = new Transform[2];
			path_2[0] = WuKon;
			path_2[1] = WukonTraget[st];
		}
		
		
		// Places the air points on the line from the leg's start to WukonTraget[st] at fraction
		// i/path_1.Length, at y = 5 and with no sideways offset. The start is WuKon, or
		// MinePath[0] or GasPath[0] when leaving 7 or 4. Example: in the last branch, 3 air points
		// in a 4-node leg get fractions 0.25, 0.5 and 0.75.
		if (!LPath) {
			if (oldst == 7 && st != 7) {
				float val = 0;
				// Here i starts at 0, so the first air point takes the x and z of MinePath[0].
				for (int i = 0; i < path_1.Length - MineCont- 1; i++) {
					val = (float) i / (path_1.Length);
					path_1[MineCont + 1 + i].localPosition =
						Vector3.Lerp(path_1[MineCont].localPosition, WukonTraget[st].localPosition, val);
					Vector3 NowPos = path_1[MineCont + 1 + i].localPosition;
					NowPos.y = 5;
					path_1[MineCont + 1 + i].localPosition = NowPos;
				}
			} else if (oldst == 4 && st != 4) {
				float val = 0;
				for (int i = 0; i < path_1.Length - GasCont- 1; i++) {
					val = (float) i / (path_1.Length);
					path_1[GasCont + 1 + i].localPosition =
						Vector3.Lerp(path_1[GasCont].localPosition, WukonTraget[st].localPosition, val);
					Vector3 NowPos = path_1[GasCont + 1 + i].localPosition;
					NowPos.y = 5;
					path_1[GasCont + 1 + i].localPosition = NowPos;
				}
			} else {
				float val = 0;
				for (int i = 1; i < path_1.Length; i++) {
					val = (float) i / path_1.Length;
					path_1[i].localPosition =
						Vector3.Lerp(path_1[0].localPosition, WukonTraget[st].localPosition, val);
					Vector3 NowPos = path_1[i].localPosition;
					NowPos.y = 5;
					path_1[i].localPosition = NowPos;
				}
			}
		}
		
		
		NowSt = st;
		
		Vector3[] PathPos = new Vector3[path_1.Length];
		for (int i = 0; i < path_1.Length; i++) {
			PathPos[i] = path_1[i].localPosition;
		}
		PathPos = PathControlPointGenerator(PathPos);
		
		// The duration grows by 0.3 s per node; for example, 4 nodes give 1.2 s.
		float TimeVal = path_1.Length*0.3f;
		
		tp = this.CreateTween(TimeVal, (o, t, s) => {
			WuKon.LookAt(path_1[path_1.Length - 1], ModelObj.up);
			WuKon.localPosition = Interp(PathPos, t);

			float TS = easeOutQuad(0, 1, Mathf.PingPong(t * 2, 1));
			WuKon.localScale = Vector3.Lerp(WuKonStartSc, WuKonStartSc * 3, TS);
		});

		// Only the direct 4–7 route finishes here; every other route finishes after leg two.
		tp.FinalAction = x => {
			if (LPath) {
				WKIsMove = false;
				oldst = NowSt;

				Transfiguration.Stop();
				Transfiguration.Clear();
				Transfiguration.Play();
				WuKongAnim(oldst);	
			}
		};
		tp.StartTween();

		// Polls once per frame until leg one ends. Leg two starts from WuKon's position at that
		// moment, because path_2[0] is WuKon.
		while (tp.IsPlaying) {
			yield return new WaitForEndOfFrame();
		}

		// path_2 stays null on the direct 4–7 route, so the method must leave here.
		if (LPath) {
			yield break;
		}
		
		PathPos = new Vector3[path_2.Length];
		for (int i = 0; i < path_2.Length; i++) {
			PathPos[i] = path_2[i].localPosition;
		}
		PathPos = PathControlPointGenerator(PathPos);
		
		// At 0.4 s per node, a two-node leg takes 0.8 s.
		TimeVal = path_2.Length*0.4f;
		tp = this.CreateTween(TimeVal, (o, t, s) => {
			WuKon.localPosition = Interp(PathPos, t);
			// Faces along the route only for stations 4 and 7, whose leg two follows the gas or
			// mine points.
			if (NowSt == 4 || NowSt == 7) {
				WuKon.LookAt(path_2[path_2.Length - 1], ModelObj.up);
			}
		});

		tp.FinalAction = x => {
			WKIsMove = false;
			oldst = NowSt;

			Transfiguration.Stop();
			Transfiguration.Clear();
			Transfiguration.Play();
			WuKongAnim(oldst);	
		};
		tp.StartTween();
	}

	/// <summary>
	/// Quadratic ease-out. With start 0 and end 1 it returns 2v − v², so 0 gives 0, 0.5 gives 0.75
	/// and 1 gives 1.
	/// </summary>
	public static float easeOutQuad(float start, float end, float value) {
		end -= start;
		return -end * value * (value - 2) + start;
	}

	/// <summary>
	/// Replaces whatever coroutine WuKongStatus holds, normally the move that just ended, with the
	/// station routine.
	/// </summary>
	public void WuKongAnim(int st) {
		if (WuKongStatus != null) {
			StopCoroutine(WuKongStatus);
			WuKongStatus = null;
		}
		WuKongStatus = WuKongAnimIE(st);
		StartCoroutine(WuKongStatus);
	}

	/// <summary>
	/// Waits 0.8 s, then starts the routine for station st and rotates the model through
	/// Model.Control.RotToFront. A value outside 0–9 triggers only the rotation.
	/// </summary>
	private IEnumerator WuKongAnimIE(int st) {
		yield return new WaitForSeconds(0.8f);
		WKIsMove = false;

		switch (st) {
			case 0:
				Solar();
				
				break;
			case 1:
				Wind();
				
				break;
			case 2:
				Model.Tidal_ToNight();
				Model.Exc(0);
				Tidal();
				break;
			case 3:
				Model.Exc(1);
				Nuclear();
				break;
			case 4:
				Model.Gas();
				Gas();
				break;
			case 5:
				Model.Exc(2);
				Biomass();
				break;
			case 6:
				Model.Exc(3);
				Hydraulic();
				break;
			case 7:
				Mine();
				break;
			case 8:
				Model.Oil();
				Oil();
				break;
			case 9:
				Heat();
				break;
		}
		Model.Control.RotToFront(st);
	}

	/// <summary>
	/// Raises the SunFlow size, plays every SolarPart and parents WuKon to WukonTraget[0]. A
	/// looping tween of length 5 then spins the target once per cycle.
	/// </summary>
	private void Solar() {
		SunFlow.startSize = 21;

		foreach (var p in SolarPart) {
			p.Play();
		}

		WuKon.parent = WukonTraget[0].transform;
		WukonTraget[0].localEulerAngles = Vector3.zero;
		WuKon.localPosition = Vector3.zero;
		WuKon.localEulerAngles = new Vector3(0, -270, 0);

		float WKz = 0;
		float WKy = 0;

		tp = this.StartTween(5, (o, t, s) => {
			float A = Mathf.Lerp(0, 360, t);
			WukonTraget[0].localEulerAngles = new Vector3(0, A, 0);
			// WKz grows by 0.1 per tween callback, so it reaches 18 after about 180 updates (a
			// frame count, not a time). After that, WKy bobs between 0 and 10, driven by Time.time
			// rather than t.
			if (WKz < 18) {
				WKz += 0.1f;
				WKz = Mathf.Clamp(WKz, 0, 18);
			} else {
				WKy = Mathf.PingPong(Time.time * 8, 10);
			}

			WuKon.localPosition = new Vector3(0, WKy, WKz);
		}, TweenFunctionType.linear, null, 0, LoopType.Loop);
	}

	/// <summary>
	/// Parks WuKon on WukonTraget[1] and sweeps it along local z from 8 to −10 and back.
	/// </summary>
	private void Wind() {
		WuKon.parent = WukonTraget[1].transform;
		WuKon.localPosition = Vector3.zero;
		WuKon.localEulerAngles = new Vector3(0, 90, 0);

		WukongAnim.SetTrigger("fan");
		
		float val = 0;
		tp = this.StartTween(3, (o, t, s) => {
			val = Mathf.Lerp(8, -10, t);
			WuKon.localPosition = new Vector3(0, 0, val);
		}, TweenFunctionType.linear, null, 0, LoopType.PingPong);
	}

	/// <summary>
	/// The target and WuKon share the same y angle on each update, so WuKon, placed 5 units out,
	/// circles the target.
	/// </summary>
	private void Tidal() {
		WuKon.parent = WukonTraget[2].transform;
		WukonTraget[2].localEulerAngles = Vector3.zero;
		WuKon.localPosition = new Vector3(5f, 0, 0f);
		WuKon.localEulerAngles = Vector3.zero;

		WukongAnim.SetTrigger("Swim_2");
		
		float val = 0;
		tp = this.StartTween(10, (o, t, s) => {
			val = Mathf.Lerp(0, 360, t);
			WukonTraget[2].localEulerAngles = new Vector3(0, val, 0);
			WuKon.localEulerAngles = new Vector3(0, val, 0);
		}, TweenFunctionType.linear, null, 0, LoopType.Loop);
	}

	/// <summary>
	/// Shuttles WuKon along NuclearPath forever, alternating the forward and reversed splines. Each
	/// tween of length 3 is followed by a 3.5 s wait. NuclearPath needs at least three points,
	/// because index 2 is the look target.
	/// </summary>
	private IEnumerator NuclearIE() {
		WuKon.parent = WukonTraget[3].transform;
		WuKon.localPosition = NuclearPath[0].localPosition;
		WuKon.localEulerAngles = Vector3.zero;
		WuKon.localScale = Vector3.one * 0.8f;
		// Pauses for one frame's length after re-parenting, before the splines are built.
		yield return new WaitForSeconds(Time.deltaTime);

		string[] AnimName = {"Transport_1", "Transport_2"};

		Vector3[] ComePos = new Vector3[NuclearPath.Length];
		Vector3[] BackPos = new Vector3[NuclearPath.Length];

		for (int i = 0; i < NuclearPath.Length; i++) {
			ComePos[i] = NuclearPath[i].localPosition;
			BackPos[i] = NuclearPath[NuclearPath.Length - 1 - i].localPosition;
		}

		ComePos = PathControlPointGenerator(ComePos);
		BackPos = PathControlPointGenerator(BackPos);

		int con = 0;

		Vector3[] Pos;
		// The tween lambda captures these as shared variables, not per-pass copies. Reassigning
		// them on the next pass would redirect a tween still running, but the 3.5 s wait outlasts
		// the tween length of 3.
		Transform LOOKT;

		while (true) {
			// Keeps con at 0 or 1, which selects the come or back half and its trigger name.
			con %= 2;

			if (con == 0) {
				LOOKT = NuclearPath[2];
				Pos = ComePos;
			} else {
				LOOKT = NuclearPath[0];
				Pos = BackPos;
			}

			tp = this.StartTween(3, (o, t, s) => {
				WuKon.LookAt(LOOKT, ModelObj.up);
				WuKon.localPosition = Interp(Pos, t);
			}, TweenFunctionType.linear, null, 0, LoopType.None);

			WukongAnim.SetTrigger(AnimName[con]);
			con++;
			yield return new WaitForSeconds(3.5f);
		}
	}

	void ComeUpdate_N() {
		WuKon.LookAt(NuclearPath[2], ModelObj.up);
		return;
	}

	void BackUpdate_N() {
		WuKon.LookAt(NuclearPath[0], ModelObj.up);
		return;
	}

	/// <summary>
	/// Runs NuclearIE in Anim_IE, separate from WuKongStatus, so it survives WuKongAnim restarting
	/// WuKongStatus. The reset steps in the hide, start-state and move routines stop it.
	/// </summary>
	private void Nuclear() {
		if (Anim_IE != null) {
			StopCoroutine(Anim_IE);
			Anim_IE = null;
		}

		Anim_IE = NuclearIE();
		StartCoroutine(Anim_IE);
	}

	/// <summary>
	/// Parks WuKon on MinePath[2] facing 270° with no tween; MinePath needs at least three points.
	/// </summary>
	private void Mine() {
		WuKon.parent = MinePath[2].transform;
		WuKon.localPosition = Vector3.zero;
		WuKon.localEulerAngles = new Vector3(0, 270, 0);

		WukongAnim.SetTrigger("Mining");
	}

	/// <summary>
	/// Loops WuKon along local z from 5 to −13 and back on GasPath[2], while raising blend shape 0
	/// of Model.Fossil.
	/// </summary>
	private void Gas() {
		WuKon.parent = GasPath[2].transform;
		WuKon.localPosition = new Vector3(-1, 0, 1.67f);

		WuKon.localEulerAngles = new Vector3(0, 100f, 0);
		WukongAnim.SetTrigger("Fly_tap");

		float val = 0;
		// Starts from the current weight, so a later visit resumes rather than restarts. The
		// weight grows by 0.2 per update until it passes 100.
		float cont = Model.Fossil.GetBlendShapeWeight(0);
		tp = this.StartTween(3, (o, t, s) => {
			if (cont <= 100) {
				cont += 0.2f;
				Model.Fossil.SetBlendShapeWeight(0, cont);
			}

			val = Mathf.Lerp(5, -13, t);

			WuKon.localPosition = new Vector3(-1, 0, val);
		}, TweenFunctionType.linear, null, 0, LoopType.PingPong);
	}

	/// <summary>
	/// Sweeps WuKon along local x from −10 to −1 and back on WukonTraget[5].
	/// </summary>
	private void Biomass() {
		WuKon.parent = WukonTraget[5].transform;
		WuKon.localPosition = Vector3.zero;
		WuKon.localEulerAngles = new Vector3(20, 90, 0);

		WukongAnim.SetTrigger("Watering");

		float val = 0;
		tp = this.StartTween(3, (o, t, s) => {
			val = Mathf.Lerp(-10, -1, t);

			WuKon.localPosition = new Vector3(val, 0, 0);
		}, TweenFunctionType.linear, null, 0, LoopType.PingPong);
	}

	/// <summary>
	/// Eases WuKon back and forth from the origin to x = 9.5, while its yaw turns from 100 to 80.
	/// </summary>
	private void Hydraulic() {
		WuKon.parent = WukonTraget[6].transform;
		WuKon.localPosition = Vector3.zero;
		WuKon.localEulerAngles = new Vector3(0, 100f, 0);

		WukongAnim.SetTrigger("Swim");
		
		Vector3[] AnEu = {new Vector3(0, 100, 0), new Vector3(0, 80, 0)};
		Vector3[] Pos = {Vector3.zero, new Vector3(9.5f, 0, 0)};
		
		tp = this.StartTween(3, (o, t, s) => {
			WuKon.localPosition =Vector3.Lerp(Pos[0],Pos[1],t);
			WuKon.localEulerAngles =Vector3.Lerp(AnEu[0],AnEu[1],t);
		}, TweenFunctionType.easeInOutQuad, null, 0, LoopType.PingPong);
	}

	/// <summary>
	/// Follows the same pattern as Solar, on WukonTraget[8] and without the sun particles.
	/// </summary>
	private void Oil() {
		WuKon.parent = WukonTraget[8].transform;
		WukonTraget[8].localEulerAngles = Vector3.zero;
		WuKon.localPosition = Vector3.zero;
		WuKon.localEulerAngles = new Vector3(0, -270, 0);

		float WKz = 0;
		float WKy = 0;
		tp = this.StartTween(5, (o, t, s) => {
			float A = Mathf.Lerp(0, 360, t);
			WukonTraget[8].localEulerAngles = new Vector3(0, A, 0);
			if (WKz < 18) {
				WKz += 0.1f;
				WKz = Mathf.Clamp(WKz, 0, 18);
			} else {
				WKy = Mathf.PingPong(Time.time * 8, 10);
			}

			WuKon.localPosition = new Vector3(0, WKy, WKz);
		}, TweenFunctionType.linear, null, 0, LoopType.Loop);
	}

	/// <summary>
	/// Holds a static pose on WukonTraget[9], where only the animator trigger plays.
	/// </summary>
	private void Heat() {
		WuKon.parent = WukonTraget[9].transform;
		WuKon.localPosition = new Vector3(0f, -2.6f, 2.6f);
		WuKon.localEulerAngles = new Vector3(0, 180, 0);

		WukongAnim.SetTrigger("Washa");
	}

	/// <summary>
	/// Pads the point list with one extra control point at each end, so that Interp's Catmull-Rom
	/// curve passes through the first and last supplied points. Each end point is mirrored: with
	/// points (0,0,0) and (1,0,0) first, the leading control point becomes (−1,0,0).
	/// </summary>
	public static Vector3[] PathControlPointGenerator(Vector3[] path) {
		Vector3[] suppliedPath;
		Vector3[] vector3s;

		//create and store path points:
		suppliedPath = path;

		//populate calculate path;
		int offset = 2;
		vector3s = new Vector3[suppliedPath.Length + offset];
		Array.Copy(suppliedPath, 0, vector3s, 1, suppliedPath.Length);

		//populate start and end control points:
		vector3s[0] = vector3s[1] + (vector3s[1] - vector3s[2]);
		vector3s[vector3s.Length - 1] = vector3s[vector3s.Length - 2] + (vector3s[vector3s.Length - 2] - vector3s[vector3s.Length - 3]);

		//is this a closed, continuous loop? yes? well then so let's make a continuous Catmull-Rom spline!
		if (vector3s[1] == vector3s[vector3s.Length - 2]) {
			Vector3[] tmpLoopSpline = new Vector3[vector3s.Length];
			Array.Copy(vector3s, tmpLoopSpline, vector3s.Length);
			tmpLoopSpline[0] = tmpLoopSpline[tmpLoopSpline.Length - 3];
			tmpLoopSpline[tmpLoopSpline.Length - 1] = tmpLoopSpline[2];
			vector3s = new Vector3[tmpLoopSpline.Length];
			Array.Copy(tmpLoopSpline, vector3s, tmpLoopSpline.Length);
		}

		return (vector3s);
	}

	/// <summary>
	/// Evaluates a Catmull-Rom curve over points padded by PathControlPointGenerator. t from 0 to 1
	/// is split into Length − 3 equal sections, each drawn between pts[currPt+1] and pts[currPt+2].
	/// Example: 7 padded points give 4 sections, and t = 0.6 falls in section 2 with u = 0.4.
	/// </summary>
	private static Vector3 Interp(Vector3[] pts, float t) {
		int numSections = pts.Length - 3;
		// Min keeps t = 1 in the last section (index 3, u = 1) instead of running past the array.
		int currPt = Mathf.Min(Mathf.FloorToInt(t * numSections), numSections - 1);
		float u = t * numSections - currPt;

		Vector3 a = pts[currPt];
		Vector3 b = pts[currPt + 1];
		Vector3 c = pts[currPt + 2];
		Vector3 d = pts[currPt + 3];

		return .5f * (
			       (-a + 3f * b - 3f * c + d) * (u * u * u)
			       + (2f * a - 5f * b + 4f * c - d) * (u * u)
			       + (-a + c) * u
			       + 2f * b
		       );
	}

	/// <summary>
	/// Holds the running move or station coroutine, so each new request can stop the old one.
	/// </summary>
	private IEnumerator WuKongStatus;
	/// <summary>
	/// Holds the nuclear shuttle coroutine.
	/// </summary>
	private IEnumerator Anim_IE;
}
