/*
 * Carries a snapshot of one train's figures for an info dialog: carriage counts and limits, daily
 * profit, cost and revenue, operating times and day length, plus the train's GameObject. The
 * constructor sets every value once, and only read-only properties expose them, so a changed train
 * needs a new package.
 */
using UnityEngine;

public class TrainInfoDailogPackage
{
	int _trainType;
	int _profitPerDay;
	int _costPerDay;
	int _revPerDay;
	
	GameObject _train;
	
	int _numCarriagesTotal;
	int _numCarriagesCurrent;
	int _numCarriagesIntended;
	int _maxPossibleNumCarriages;
	int _carriageProfits;
	int _currentTrainUpgradeLimit;
	int _costPerCarriage;
	
	/// <summary>
	/// These times and the day length are floats here, unlike the whole-number OperationStart and
	/// OperationEnd of TrainTimesInfo.
	/// </summary>
	float _operationStart;
	float _operationEnd;
	float _dayLength;
	
	bool _isResourceTrain;
	
	/// <summary>
	/// The argument order differs from the field order: the three carriage counts come first as
	/// intended, current and total, and costPerCarriage comes before maxPossibleCarriageNum near
	/// the end; swapping two ints still compiles.
	/// </summary>
	public TrainInfoDailogPackage(int carriageNumIntended, int carriageNumCurrent, int carriageNumTotal, int trainType, int profitPerDay, int costPerDay, int revPerDay, GameObject train, int carriageProfits, int currentTrainUpgradeLimit, bool isResourceTrain, int costPerCarriage, int maxPossibleCarriageNum, float operationStart, float operationEnd, float dayLength)
	{
		_numCarriagesIntended = carriageNumIntended;
		_numCarriagesCurrent = carriageNumCurrent;
		_numCarriagesTotal = carriageNumTotal;
		
		_trainType = trainType;
		_profitPerDay = profitPerDay;
		_costPerDay = costPerDay;
		_revPerDay = revPerDay;
		_train = train;
		_carriageProfits = carriageProfits;
		_currentTrainUpgradeLimit = currentTrainUpgradeLimit;
		
		_isResourceTrain = isResourceTrain;
		
		_costPerCarriage = costPerCarriage;
		
		_maxPossibleNumCarriages = maxPossibleCarriageNum;
		
		_operationStart = operationStart;
		_operationEnd = operationEnd;
		_dayLength = dayLength;
	}
	
	public int CarriageNumIntended{
		get{
			return _numCarriagesIntended;
		}
	}
	
	public int CarriageNumCurrent{
		get{
			return _numCarriagesCurrent;
		}
	}
	
	public int CarriageNumTotal{
		get{
			return _numCarriagesTotal;
		}
	}
	
	public int Type{
		get{
			return _trainType;
		}
	}
	
	public int ProfitPerDay{
		get{
			return _profitPerDay;
		}
	}
	
	public int CostPerDay{
		get{
			return _costPerDay;
		}
	}
	
	public int RevPerDay{
		get{
			return _revPerDay;
		}
	}
	
	/// <summary>
	/// The GameObject is held by reference, so it reflects the live train.
	/// </summary>
	public GameObject Train{
		get{
			return _train;
		}
	}
	
	public int CarriageProfits{
		get{
			return _carriageProfits;
		}
	}
	
	public int CurrentTrainUpgradeLimit{
		get{
			return _currentTrainUpgradeLimit;
		}
	}
	
	public bool IsResourceTrain{
		get{
			return _isResourceTrain;
		}
	}
	
	public int CostPerCarriage{
		get{
			return this._costPerCarriage;
		}
	}
	
	public int MaxPossibleNumCarriages{
		get{
			return this._maxPossibleNumCarriages;
		}
	}
	
	public float OperationStart
	{
		get{
			return _operationStart;
		}
	}
	
	public float OperationEnd
	{
		get{
			return _operationEnd;
		}
	}
	
	public float DayLength
	{
		get{
			return _dayLength;
		}
	}
}
