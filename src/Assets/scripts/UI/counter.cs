using UnityEngine;

public class counter {
	
	/// <summary>
	/// Count is stored as two parts whose sum is the count; the setter splits it at random, and Add
	/// and Dec change only cnt2.
	/// </summary>
	private int cnt1 = 0;
	private int cnt2 = 0;
	
	public Scaleform.Value visuals;
	
	/// <summary>
	/// Subtracted from count to give the number shown; at zero or below the visuals turn red and
	/// lock.
	/// </summary>
	private int actualMask = 0;
	
	public counter(int cnt): base() {
		// Runs before visuals can be assigned, so the setter skips the display update.
		this.count = cnt;
	}
	
	public int shopMask {
		get {
			return actualMask;
		}
		
		set {
			if(value == actualMask) return;
			else {
				actualMask = value;
				visuals.SetMember("txtCount",(count-actualMask).ToString());
				if(count-actualMask <=0 ) {
					
					visuals.SetMember("color",16733525); //16733525-red
					
					visuals.SetMember("lock", true);
					
				} else {
					visuals.SetMember("color",16777215);//16777215-white
					
					visuals.SetMember("lock", false);
				}
				
				return;
				
			}
		}
	}
	
	public int count {
		get {
			return cnt1+cnt2;
		}
		
		set {
			// Unity's integer Random.Range excludes the max, so for 5 cnt1 is 0 to 4 and cnt2
			// makes up the rest.
			cnt1 = Random.Range(0,value);
			cnt2 = (value - cnt1);
			
			if(visuals != null) {
				visuals.SetMember("txtCount",(value-actualMask).ToString());
				if(value-actualMask <=0 ) {
					visuals.SetMember("color",16733525); //16733525-red
					visuals.SetMember("lock", true);
				} else {
					visuals.SetMember("color",16777215);//16777215-white
					visuals.SetMember("lock", false);
				}
			}
		
		}
	}
	
	public void Add(int cnt){
		
		if(visuals != null) {
			// Unlocks only when crossing zero, e.g. count 2, mask 2, Add(1) gives 1, turns white.
			if((count-actualMask) <= 0 && ((count-actualMask)+cnt)>0) {
					visuals.SetMember("color",16777215);//16777215-white
					visuals.SetMember("lock", false);
			}
			cnt2 += cnt;
			visuals.SetMember("txtCount",(count-shopMask).ToString());
		} else cnt2 += cnt;
	}
	
	public void Dec(int cnt){
		cnt2 -= cnt;
		if(visuals != null) {
			visuals.SetMember("txtCount",(count-shopMask).ToString());
			
			// Only relocks; above zero the color is left as it was.
			if((count-actualMask) <=0 ) {
					visuals.SetMember("color",16733525);//16733525-red
					visuals.SetMember("lock", true);
			}
		}
	}
}
