/*
 * Simplifies a drawn stroke and cuts it into linked curve pieces. Nodes on straight runs are
 * dropped, the rest is cut at turns sharper than a threshold, and GetDivideLineType splits each
 * cut into left, right and other runs. All pieces are chained through prevFhbArc and nextFhbArc in
 * drawing order and left in classResult. For a closed path the last piece is linked back to the
 * first and the seam between them may be moved.
 */
using System.Collections.Generic;
using UnityEngine;

public class FreeHandBezier
{
	// 結果挿入
	public List<FhbArc> classResult;

	/// <summary>
	/// Both thresholds arrive in degrees and become radians; dividing by 180.0f keeps this in
	/// floating point, so 10 gives about 0.1745 rather than 0.
	/// </summary>
	public FreeHandBezier(FhbArc srcPositions, int straightRangeAngle, int sharpCornerAngle, bool closePath)
	{

		// 直線判定角度しきい値を変換
		float rangeAngle = Mathf.PI * (straightRangeAngle / 180.0f);
		float sharpAngle = Mathf.PI * (sharpCornerAngle / 180.0f);

		//--------------------------
		// 直線ノード削除
		//--------------------------
		// 直線距離内のノードを削除
		FhbArc srcPositionsClear = srcPositions.CloneSelf(0, 0);
		// Each pass skips the run of nodes counted as straight from i and copies only the node
		// where that run ends.
		for (int i = 0; i < srcPositions.GetCount() - 1;)
		{
			// 直線上のノードを削除
			// 直線とみなされる最小要素2の配列を取得
			i += srcPositions.GetStraightNodeCount(i, rangeAngle);
			// 直線リストへ挿入
			srcPositionsClear.AddCopy(srcPositions, i);
		}

		//--------------------------
		// 直線ではない座標のみで分割する
		//--------------------------
		List<FhbArc> bufFhbItems = new List<FhbArc>();
		// 編集バッファ生成
		FhbArc bufPositions = new FhbArc(ComCs.CloneVector(srcPositionsClear.GetV2(0)), false, false);
		// 先頭を登録しているため添え字は１からスタート
		for (int i = 1; i < srcPositionsClear.GetCount() - 1; i++)
		{
			// 先頭かは含めない
			bufPositions.AddCopy(srcPositionsClear, i);
			// 終端と先頭を除く両側の結線が一定角度未満ならカットリストに追加
			if (ComCs.GetAngle(srcPositionsClear.GetV2(i - 1), srcPositionsClear.GetV2(i), srcPositionsClear.GetV2(i + 1)) < sharpAngle)
			{
				// At a sharp node the current piece ends on node i and the next piece starts with
				// a copy of that same node, so neighbouring pieces share the corner. The first and
				// last nodes are never tested.
				bufFhbItems.Add(bufPositions);
				// コピー先を再生成
				bufPositions = new FhbArc(ComCs.CloneVector(srcPositionsClear.GetV2(i)), true, false);
			}
		}

		// 終端値を挿入
		bufPositions.AddCopy(srcPositionsClear, srcPositionsClear.GetCount() - 1);
		bufFhbItems.Add(bufPositions);

		//--------------------------
		// 直線種別分割
		//--------------------------
		// 結果挿入
		classResult = new List<FhbArc>();

		// preFhbArc carries over between pieces, so the links also cross corner cuts.
		FhbArc preFhbArc = null;
		foreach (FhbArc srcFhbArc in bufFhbItems)
		{
			// 種別ごとに分割した配列を取得
			foreach (FhbArc dividLineType in GetDivideLineType(srcFhbArc, closePath))
			{
				if (preFhbArc != null)
				{
					preFhbArc.nextFhbArc = dividLineType;
					dividLineType.prevFhbArc = preFhbArc;
				}
				classResult.Add(dividLineType);
				preFhbArc = dividLineType;
			}
		}

		// The seam check looks at the turn made by the tail's GetV2(-2) node and the head's first
		// two nodes.
		if (closePath == true)
		{
			// 閉経路なら最後地点の補正

			// 一つ目と最後のアーク
			FhbArc fhbArcHead = classResult[0];
			FhbArc fhbArcTail = classResult[classResult.Count - 1];
			// つなげる
			fhbArcHead.prevFhbArc = fhbArcTail;
			fhbArcTail.nextFhbArc = fhbArcHead;


			// 終端と先端の2要素目で角度確認
			Vector2 pos3Tail = ComCs.CloneVector(fhbArcTail.GetV2(-2));
			Vector2 posHead0 = ComCs.CloneVector(fhbArcHead.GetV2(0));
			Vector2 posHead1 = ComCs.CloneVector(fhbArcHead.GetV2(1));
			// 補正なしなら尖り要素の確認のみ
			if (ComCs.GetAngle(pos3Tail, posHead0, posHead1) < sharpAngle)
			{
				fhbArcHead.sharpDivided = true; // とがりあり
				// A sharp seam is only flagged on the head, and both ends are left as they are.
				return;				// 尖っているので追加操作はノータッチ
			}

			// 左右の切り替わりの場合は接続点を共有して方向をもたせる
			FhbArc.LINE_TYPE lineTypeHead = fhbArcHead.GetLineType();
			FhbArc.LINE_TYPE lineTypeTail = fhbArcTail.GetLineType();
			// Only a left/right swap across the seam is adjusted; other pairs keep the plain link.
			if ((lineTypeHead == FhbArc.LINE_TYPE.LEFT && lineTypeTail == FhbArc.LINE_TYPE.RIGHT)
				|| (lineTypeHead == FhbArc.LINE_TYPE.RIGHT && lineTypeTail == FhbArc.LINE_TYPE.LEFT))
			{
				// 方向変更あり
				fhbArcHead.dirChanging = true;

				// 方向が読める3要素の順方向に沿っているかどうか
				FhbArc.LINE_TYPE lr = 0 < ComCs.GetLR(pos3Tail, posHead0, posHead1) ? FhbArc.LINE_TYPE.LEFT : FhbArc.LINE_TYPE.RIGHT;

				// lr is the side the three seam points turn toward, and it decides which piece
				// receives the shared point.
				if (lineTypeHead == lr)
				{
					// 先行と同じ方向なら中間点を先頭に挿入し、終端を更新する
					int indexLast = fhbArcTail.GetCount() - 1;	// 終端の要素最後
					Vector2 addJmpPos = ComCs.GetCenter(pos3Tail, posHead0);
					fhbArcHead.InsertTopNode(addJmpPos, fhbArcTail.GetDir(indexLast));
					// Example: tail point (0,0) and head start (2,0) give (1,0). This becomes the
					// head's new first node and replaces the tail's last node, so both pieces meet
					// there.
					fhbArcTail.SetV2(indexLast, addJmpPos);
				}
				else
				{
					// 異なる向きなら先頭の中間点を終端に追加して接続する
					Vector2 addJmpPos = ComCs.GetCenter(posHead0, posHead1);
					fhbArcHead.SetV2(0, addJmpPos);
					// Here the head's first node moves to the GetCenter point of its first two
					// nodes, and the tail is extended to the same point using the head's node 1
					// direction.
					fhbArcTail.AddPositionDirection(addJmpPos, fhbArcHead.GetDir(1));
				}
			}
		}
	}

	/// <summary>
	/// // 直線のみを摘出し配列に追加
	/// </summary>
	/// <param name="srcFhbArc"> 原本 </param>
	/// <returns> 直線摘出要素配列 </returns>
	private List<FhbArc> GetDivideLineType(FhbArc srcFhbArc, bool closePath)
	{
		// 結果配列
		List<FhbArc> bufLine = new List<FhbArc>();

		//-------------
		// 種別要素に分割して記入
		//-------------
		List<FhbArc> fhbLineTypeClasses = new List<FhbArc>();

		int indexMax = srcFhbArc.GetCount() - 1; // 最大量

		// 編集バッファの位置
		int indexFhbArc = 0;

		// 各line部通過後の保持
		FhbArc preClone = null;

		// 横線介入編集用要素
		FhbArc horizProtect = null;

		bool PreHoriz = false;	// 横線追加直後の判定用
		// 分離して記入
		do
		{
			// バッファに種別を選択分割してコピー
			FhbArc fhbArcLRO = srcFhbArc.CloneFhbLRO(indexFhbArc, preClone);
			if (fhbArcLRO != null)
			{
				preClone = fhbArcLRO;	// 前の要素を保持
				if (horizProtect != null)
				{
					horizProtect = null;	// 保護領域を解除
				}

				// 挿入後、次の走査位置を進める
				fhbLineTypeClasses.Add(fhbArcLRO);
				// Advancing by count minus one makes this run's last node the next run's first.
				// For example, a run of 4 nodes starting at 0 moves the index to 3.
				indexFhbArc += fhbArcLRO.GetCount() - 1;
			}
			else
			{
				// When CloneFhbLRO finds no run, nodes gather into horizProtect, which becomes
				// preClone for the next attempt (null when a new one starts).
				preClone = horizProtect;
				// 横線が見つからなかった
				if (horizProtect == null)
				{
					// 原本の対象の横線1行を編集し挿入
					horizProtect = srcFhbArc.CloneSelf(indexFhbArc, indexFhbArc + 1);
					fhbLineTypeClasses.Add(horizProtect);
					// The new horizontal piece already holds nodes index and index+1, so PreHoriz
					// stops the next step from adding index+1 again.
					PreHoriz = true;
				}
				else
				{
					// 保護領域があるなら、次の要素に進めつつ要素追加
					if (PreHoriz == false)
					{
						horizProtect.AddPositionDirection(srcFhbArc.GetV2(indexFhbArc), srcFhbArc.GetDir(indexFhbArc));
					}
					PreHoriz = false;

				}
				indexFhbArc++;
				if (indexMax == indexFhbArc)
				{
					// 最終地点なら終端の挿入作業 (a piece just started already holds it)
					if (PreHoriz == false)
					{
						horizProtect.AddPositionDirection(srcFhbArc.GetV2(indexFhbArc), srcFhbArc.GetDir(indexFhbArc));	// 終端挿入
					}
					break;	// 抜けて終了
				}
			}
		} while (indexMax > indexFhbArc);

		//--------------------------
		// 直線のみ摘出(交点に尖っている場合はベジエが尖らず細切れになるので一塊に)
		//--------------------------
		foreach (FhbArc fhbLineTypeClass in fhbLineTypeClasses)
		{
			// 横線以外を摘出して含める
			if (fhbLineTypeClass.GetLineType() == FhbArc.LINE_TYPE.LEFT || fhbLineTypeClass.GetLineType() == FhbArc.LINE_TYPE.RIGHT)
			{
				// 90度以下で連結部を区切った配列を得て格納
				foreach (FhbArc item in fhbLineTypeClass.DividSelf(90f, closePath))
				{
					// Left and right runs are cut again where DividSelf finds joins of 90 degrees
					// or less; other runs stay whole.
					bufLine.Add(item);
				}
			}
			else
			{
				// 横線なら分割せずに格納
				bufLine.Add(fhbLineTypeClass);
			}
		}

		return bufLine;
	}
}
