namespace ProfiledTarget
{
	using System;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Threading;

/// <summary>
/// The program's own work, what gets profiled: two shoppers, each on its own thread, fill a basket
/// with items and add it up, round after round, 200 ms apart; each one's last basket is kept in a
/// static field; then the main thread adds up the kept baskets. Every function tells the Recorder
/// of its call, every constructor of its object. Each basket's receipt is a native block; a
/// shopper gives back its last receipt when it gets the next, and the main thread takes one more
/// block pointing to the last two; those three are never given back. The main thread also adds
/// up the baskets in a block that it drops without giving it back, the one leaked block.
/// </summary>
static class Work
{
	public static Basket[]	kept = new Basket[2];
	public static IntPtr[]	receipts = new IntPtr[2];
	public static IntPtr	summary;

	public static long	Run(int rounds)
	{
		using (Recorder.Enter(MethodBase.GetCurrentMethod())) {
			Thread[] shoppers = new Thread[kept.Length];
			for (int i = 0; i < shoppers.Length; ++i) {
				int shopper = i;
				shoppers[i] = new Thread(delegate() { Shop(shopper, rounds); });
				shoppers[i].Start();
			}
			foreach (Thread thread in shoppers) {
				thread.Join();
			}
			return Report();
		}
	}

	static void	Shop(int shopper, int rounds)
	{
		using (Recorder.Enter(MethodBase.GetCurrentMethod())) {
			for (int round = 0; round < rounds; ++round) {
				Basket basket = Fill(shopper, round);
				if (basket.Total() > 0) {
					kept[shopper] = basket;
				}
				IntPtr receipt = basket.Receipt();
				if (receipts[shopper] != IntPtr.Zero) {
					NativeHeap.Free(receipts[shopper]);
				}
				receipts[shopper] = receipt;
				Thread.Sleep(200);
			}
		}
		Recorder.ThreadEnd();
	}

	static Basket	Fill(int shopper, int round)
	{
		using (Recorder.Enter(MethodBase.GetCurrentMethod())) {
			Basket basket = new Basket();
			for (int i = 0; i < 3 + shopper + round % 3; ++i) {
				basket.Add(new Item(string.Format("item {0}.{1}.{2}", shopper, round, i), 10 * (i + 1)));
			}
			return basket;
		}
	}

	static long	Report()
	{
		using (Recorder.Enter(MethodBase.GetCurrentMethod())) {
			long total = 0;
			IntPtr totals = NativeHeap.Alloc(8 * kept.Length);
			for (int i = 0; i < kept.Length; ++i) {
				Marshal.WriteInt64(totals, 8 * i, kept[i].Total());
				total += Marshal.ReadInt64(totals, 8 * i);
			}
			// totals is never given back and its last pointer goes with this call: a leak.
			summary = NativeHeap.Alloc(IntPtr.Size * receipts.Length);
			for (int i = 0; i < receipts.Length; ++i) {
				Marshal.WriteIntPtr(summary, IntPtr.Size * i, receipts[i]);
			}
			return total;
		}
	}
}

class Basket
{
	Item	first;
	int		count;

	public Basket()
	{
		Recorder.Allocated(this);
		using (Recorder.Enter(MethodBase.GetCurrentMethod())) {
		}
	}

	public void	Add(Item item)
	{
		using (Recorder.Enter(MethodBase.GetCurrentMethod())) {
			item.next = first;
			first = item;
			++count;
		}
	}

	public long	Total()
	{
		using (Recorder.Enter(MethodBase.GetCurrentMethod())) {
			return Sum(first);
		}
	}

	/// <summary>
	/// The prices, one int each, in a native block.
	/// </summary>
	public IntPtr	Receipt()
	{
		using (Recorder.Enter(MethodBase.GetCurrentMethod())) {
			IntPtr receipt = NativeHeap.Alloc(4 * count);
			int i = 0;
			for (Item item = first; item != null; item = item.next) {
				Marshal.WriteInt32(receipt, 4 * i++, item.price);
			}
			return receipt;
		}
	}

	static long	Sum(Item item)
	{
		using (Recorder.Enter(MethodBase.GetCurrentMethod())) {
			return (item == null) ? 0 : item.price + Sum(item.next);
		}
	}
}

class Item
{
	public string	name;
	public int		price;
	public Item		next;

	public Item(string name, int price)
	{
		Recorder.Allocated(this);
		using (Recorder.Enter(MethodBase.GetCurrentMethod())) {
			this.name = name;
			this.price = price;
		}
	}
}

}
