/*
 * Holds whole-number operation start and end values, both settable.
 */
using UnityEngine;

public class TrainTimesInfo{

	public TrainTimesInfo () {
	}
	
	public int OperationStart{ get; set; }

	public int OperationEnd { get; set; }
}
