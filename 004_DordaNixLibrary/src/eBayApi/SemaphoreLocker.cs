namespace DordaNix.Library.eBayApi
{
    /// <summary>
    /// An async mutex: runs one piece of work at a time.
    /// </summary>
    public class SemaphoreLocker
    {
        private readonly SemaphoreSlim semaphore = new SemaphoreSlim(1, 1);

        public async Task<T> LockAsync<T>(Func<Task<T>> worker)
        {
            await semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                return await worker().ConfigureAwait(false);
            }
            finally
            {
                semaphore.Release();
            }
        }

        public async Task LockAsync(Func<Task> worker)
        {
            await semaphore.WaitAsync().ConfigureAwait(false);
            try
            {
                await worker().ConfigureAwait(false);
            }
            finally
            {
                semaphore.Release();
            }
        }
    }
}
